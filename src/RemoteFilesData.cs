/*
 * Keeps the song catalogue and song files on the device. It loads the bundled config and the
 * user's own song list, decides for each song whether a file must be fetched, and downloads or
 * copies it into persistent storage. One instance survives scene loads and is reached through
 * instance, which the static RemotePath also reads for the retry count. Coroutines share www and
 * currentFileStatus, so callers poll them while a transfer runs. With MIDI enabled, each song file
 * is followed by its MIDI file, and a song is READY only once both are saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using Evvezo.Data;

public class RemoteFilesData : MonoBehaviour
{
    public static string configFileName = "songconfig.csv";
    public const string languageFileName = "localization.csv";
    public static RemoteFilesData instance;
    /// <summary>
    /// Holds the current song transfer, which GetProgress and GetError read; it is replaced when
    /// the MIDI phase starts.
    /// </summary>
    WWW www;
    [HideInInspector]
    public FILE_DATA_STATUS currentFileStatus;
    public Dictionary<string, Item> songList;
    public Dictionary<string, Item> localSongList;
    [HideInInspector]
    public List<NoteData> noteDatas;
    /// <summary>
    /// Songs shipped inside the app, which are copied from streaming assets instead of being
    /// downloaded.
    /// </summary>
    string[] alreadySongs = {"TrapHipHop.mp3" };
    [HideInInspector]
    public bool isCheckedVersions;
    /// <summary>
    /// Counts failed song downloads; it caps retries and picks the mirror in RemotePath.
    /// </summary>
    int retry_times;
    /// <summary>
    /// The first instance becomes the singleton and creates both dictionaries; any later copy
    /// destroys its own GameObject.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            songList = new Dictionary<string, Item>();
            localSongList = new Dictionary<string, Item>();
        }
        else if (instance != null)
            Destroy(gameObject);
    }
    /// <summary>
    /// Runs once, guarded by isCheckedVersions. When the stored language version is lower than the
    /// remote one, a background download starts, and the local song list loads without waiting for
    /// it. System.Version throws on strings that are not dotted numbers.
    /// </summary>
    public void CheckVersions()
    {
        if (!isCheckedVersions)
        {
            isCheckedVersions = true;
            Version _oldDataVersion = new Version(Configuration.GetDataVersion());
            Version remoteDataVersion = new Version(RemoteCfg.GetString(RemoteCfg.Key.DataVersion));

            _oldDataVersion = new Version(Configuration.GetLanguageVersion());
            remoteDataVersion = new Version(RemoteCfg.GetString(RemoteCfg.Key.LanguageVersion));
            if (_oldDataVersion < remoteDataVersion)
            {
                StartCoroutine(DownloadCSVData(languageFileName));
            }
            LoadSongLocal();
        }
    }


    /// <summary>
    /// Works only with MIDI enabled. User songs use their stored path and other songs their
    /// persistent copy, turned into the MIDI name and parsed at Easy. noteDatas starts empty and is
    /// filled by the success callback; a missing file, or one of 10 bytes or fewer, leaves it
    /// empty.
    /// </summary>
    public void LoadCurrentNoteData()
    {
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
        {
            noteDatas = new List<NoteData>();
            Item _currentSong = CoreData.instance.GetCurrentSong();
            string localMidiPath;
            if (instance.IsLocalSong(_currentSong.path))
            {
                localMidiPath = _currentSong.path;
            }
            else
            {
                localMidiPath = LocalPath(_currentSong.path);
            }
            localMidiPath = Util.SongToMidi(localMidiPath);
            byte[] _data = LoadFileBinary(localMidiPath);
            if (_data != null && _data.Length > 10)
            {
                NoteGeneration.LoadFileContent(LoadFileBinary(localMidiPath), Difficulty.Easy, (resSucess) =>
                {
                    noteDatas = resSucess;
                }, (resError) =>
                {
                });
            }
        }
    }


    public void CopyMp3FileStreaming(string fileName)
    {
        StartCoroutine(IECopyMp3FileStreaming(fileName));
    }

    /// <summary>
    /// Starts CheckVersions once the remote config is loaded, and is ready only when the catalogue
    /// is also non-empty.
    /// </summary>
    public bool IsReady()
    {
        if (RemoteCfg.loaded)
            CheckVersions();
        return songList.Count > 0 && RemoteCfg.loaded;
    }
    /// <summary>
    /// Returns true when the song must be downloaded. It returns false when the file is on disk and
    /// current, or is being copied from the app, in which case the coroutine sets currentFileStatus
    /// later. When the file exists, song must be a songList key, or the indexer throws.
    /// </summary>
    public bool IsNewData(string song)
    {
        currentFileStatus = FILE_DATA_STATUS.NONE;
        string localPath = LocalPath(song);
         
        // With MIDI on, the MIDI file is checked instead, since it is saved only after the song
        // file succeeded. With MIDI off, a leftover MIDI deletes both files and so forces a fresh
        // fetch.
        if (RemoteCfg.GetBool( RemoteCfg.Key.Enable_MIDI))
        {
            localPath = Util.SongToMidi(localPath);
        }else if (File.Exists(Util.SongToMidi(localPath)))
            {
                DeleteLocalFile(song);
            }

        if (File.Exists(localPath))
        {
            // A catalogue version above the stored one, such as 3 against 2, marks the file as
            // stale.
            if (songList[song].version > CoreData.GetSongVersion(song))
            {
                this.currentFileStatus = FILE_DATA_STATUS.NEED_UPDATE;
                return true;
            }
            else
            {
                currentFileStatus = FILE_DATA_STATUS.READY;
                return false;
            }
        }
        if (alreadySongs.Length > 0)
        {
            for (int i = 0; i < alreadySongs.Length; i++)
            {
                if (song == alreadySongs[i])
                {
                    StartCoroutine(IECopyMp3FileStreaming(song));
                    return false;
                }
            }
        }
        else
        {
            StartCoroutine(IECopyMp3FileStreaming(song));
            return false;
        }
        return true;
    }

    public void PrepareRemoteData(string song)
    {
        retry_times = 0;
        StartCoroutine(DownloadMp3Data(song));
    }

    /// <summary>
    /// A failed song request is reported and restarted with retry_times raised, for up to six
    /// attempts: counts 0–1 use mirror 0, counts 2–3 mirror 1, and counts 4–5 mirror 2. A failed
    /// MIDI request is reported but not retried.
    /// </summary>
    IEnumerator DownloadMp3Data(string song)
    {
        string path = RemotePath(song);
        www = new WWW(path);
        yield return www;
        if (www.error == null)
        {
            FILE_DATA_STATUS stt = SaveFileBinary(www.bytes, song);
            if (stt == FILE_DATA_STATUS.READY && RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
            {
                path = Util.SongToMidi(path);
                www = new WWW(path);
                yield return www;
                if (www.error == null)
                {
                    currentFileStatus = SaveFileBinary(www.bytes, Util.SongToMidi(song));
                }
                else
                {
                    this.currentFileStatus = FILE_DATA_STATUS.ERROR;
                    AnalyticHelper.DownloadFailed(www.url, www.error, retry_times);
                }
            }
            else
                this.currentFileStatus = stt;
        }
        else
        {
            AnalyticHelper.DownloadFailed(www.url, www.error, retry_times);
            if (retry_times < 5)
            {
                retry_times++;
                StartCoroutine(DownloadMp3Data(song));
            }
            else
                this.currentFileStatus = FILE_DATA_STATUS.ERROR;
        }
    }

    /// <summary>
    /// Only the language file is acted on. It is saved, and its version recorded so CheckVersions
    /// stops refetching, only if LocalizationManager accepts the text.
    /// </summary>
    IEnumerator DownloadCSVData(string fileName)
    {
        WWW wwwTemp = new WWW(RemotePath(fileName));
        yield return wwwTemp;
        if (fileName == languageFileName && wwwTemp.error == null && wwwTemp.isDone)
        {
            if (LocalizationManager.instance.GetDictionary(wwwTemp.text))
            {
                SaveFile(wwwTemp.text, fileName);
                Configuration.SetLanguageVersion(RemoteCfg.GetString(RemoteCfg.Key.LanguageVersion));
            }
        }
    }


    public delegate void SongListLoadedHandler();
    public event SongListLoadedHandler onSongListLoaded;

    public void TriggerEvent()
    {
        if (onSongListLoaded != null)
            onSongListLoaded();
    }

    public float GetProgress()
    {
        if (www != null)
        {
            return www.progress;
        }
        return 0;
    }

    /// <summary>
    /// Returns non-null only once retries are used up and the current request has failed.
    /// </summary>
    public string GetError()
    {
        if (retry_times >= 5)
            if (www != null)
                return www.error;
        return null;
    }

    public static string GetFileName(int level)
    {
        return level.ToString();
    }

    /// <summary>
    /// Replaces any existing file; exceptions are shown as a message instead of being thrown.
    /// </summary>
    public void SaveFile(string data, string fileName)
    {
        try
        {
            FileInfo _file = new FileInfo(LocalPath(fileName));
            StreamWriter _writer;
            if (!_file.Exists)
            {
                _writer = _file.CreateText();
            }
            else
            {
                _file.Delete();
                _writer = _file.CreateText();
            }

            using (_writer)
            {
                _writer.Write(data);
                _writer.Close();
            }
        }
        catch (Exception e)
        {
            Util.ShowMessage(e.Message + "", 0);
        }
    }
    /// <summary>
    /// Overwrites the file. For a catalogue key it stores the catalogue version, so IsNewData then
    /// treats the file as current.
    /// </summary>
    FILE_DATA_STATUS SaveFileBinary(byte[] data, string fileName)
    {
        try
        {
            FileInfo _file = new FileInfo(LocalPath(fileName));
            using (BinaryWriter _writer = new BinaryWriter(_file.Create()))
            {
                _writer.Write(data);
                _writer.Close();
            }
            if (songList.ContainsKey(fileName))
                CoreData.SetSongVersion(fileName, songList[fileName].version);
            return FILE_DATA_STATUS.READY;
        }
        catch (Exception e)
        {
            SceneFader.instance.SetError(e.Message + "");
            return FILE_DATA_STATUS.ERROR;
        }
    }

    /// <summary>
    /// Takes a name under persistent storage and returns an empty string, not null, when the file
    /// is absent; LoadFileBinary instead takes a full path and returns null.
    /// </summary>
    public static string LoadFile(string fileName)
    {

        string _data = string.Empty;
        string localpath = LocalPath(fileName);
        if (File.Exists(localpath))
        {
            StreamReader _reader = File.OpenText(localpath);
            _data = _reader.ReadToEnd();
            _reader.Close();
        }
        return _data;
    }

    public static byte[] LoadFileBinary(string path)
    {
        byte[] _data = null;
        if (File.Exists(path))
        {
            using (FileStream _stream = File.OpenRead(path))
            {
                using (var _reader = new BinaryReader(_stream))
                {
                    _data = _reader.ReadBytes((int)_stream.Length);
                }
            }
        }
        return _data;
    }

    /// <summary>
    /// With MIDI on, songconfig.csv becomes the resource "Sound/songconfig_midi"; otherwise it
    /// becomes "Sound/songconfig". An empty parse keeps the previous list.
    /// </summary>
    public void LoadSongConfig()
    {
        string configRaw = null;
        string configResource = string.Empty;
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
        {
            configResource = "Sound/" + configFileName.Replace(".csv", "_midi");
        }
        else
        {
            configResource = "Sound/" + configFileName.Replace(".csv", string.Empty);
        }
        TextAsset text = Resources.Load(configResource) as TextAsset;
        configRaw = text.text;
        Dictionary<string, Item> _newSongList = CSVReader.GetConfig(configRaw);
        if (_newSongList.Count > 0)
        {
            songList = _newSongList;
        }
    }
    /// <summary>
    /// SaveFileLocalSong writes path and name in Base64, which has no '.', so rows whose path
    /// contains ".mp3" are skipped. Decode errors are swallowed and leave the raw text. Every entry
    /// becomes OPEN, a BMP below 50 becomes 100, and a duplicate decoded path makes Add throw.
    /// </summary>
    public void LoadSongLocal()
    {
        Dictionary<string, Item> _list = CSVReader.GetConfig(LoadFile("songlocal.csv"));
        foreach (Item item in _list.Values)
        {
            if (!item.path.Contains(".mp3"))
            {
                try
                {
                    item.path = Util.Base64Decode(item.path);
                    item.name = Util.Base64Decode(item.name);
                }
                catch { }

                item.type = SONGTYPE.OPEN.ToString();
                if (item.bmp < 50)
                    item.bmp = 100;
                localSongList.Add(item.path, item);
            }
        }
    }
    /// <summary>
    /// The new song is inserted before the existing entries. A path already present makes Add throw
    /// before anything is saved.
    /// </summary>
    public void AddSongLocal(Item song)
    {
        Dictionary<string, Item> _list = new Dictionary<string, Item>();
        _list.Add(song.path, song);
        foreach (Item s in localSongList.Values)
        {
            _list.Add(s.path, s);
        }
        localSongList = _list;
        SaveFileLocalSong();
        CoreData.instance.SetSelectedThemeBySong(song.path, true);
    }

    void SaveFileLocalSong()
    {
        // These are the exact headers GetConfig looks for. Base64 keeps commas in a path or name
        // from splitting the row, and no newline follows the last row.
        string _data = "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n";
        int index = 0;
        foreach (Item s in localSongList.Values)
        {
            index++;
            _data += Util.Base64Encode(s.path) + ",";
            _data += Util.Base64Encode(s.name) + ",";
            _data += s.bmp + ",";
            _data += s.startTime + ",";
            _data += s.diamonds + ",";
            _data += s.type + ",";
            _data += s.version;
            if (index < localSongList.Count)
                _data += "\n";
        }
        SaveFile(_data, "songlocal.csv");
    }

    public void RemoveSongLocal(string key)
    {
        SuperpoweredSDK.instance.RemoveMusic(key);
        localSongList.Remove(key);
        SaveFileLocalSong();
    }

    public bool IsLocalSong(string songpath)
    {
        return localSongList.ContainsKey(songpath);
    }

    /// <summary>
    /// Uses the downloaded file only when the stored language version differs from the bundled one,
    /// and falls back to the bundled resource when that file is missing or empty.
    /// </summary>
    public static string GetLanguageData()
    {
        string configLang = null;
        if (Configuration.GetLanguageVersion() != RemoteCfg.LanguageVersion_Local)
            configLang = LoadFile(languageFileName);
        if (configLang == null || configLang == string.Empty)
        {
            TextAsset textAsset = Resources.Load(languageFileName.Replace(".csv", string.Empty)) as TextAsset;
            configLang = textAsset.text;
        }
        return configLang;
    }
    /// <summary>
    /// The language file sits beside the config: the config URL is cut at its last '/' and the name
    /// appended, so .../cfg/x.csv becomes .../cfg/localization.csv. Song files choose from the path
    /// list by retry count: 0–1 the first, 2–3 the second, 4 and above the third. The list
    /// therefore needs three entries, and instance must exist.
    /// </summary>
    public static string RemotePath(string fileName)
    {
        if (fileName == configFileName)
        {
            return RemoteCfg.GetString(RemoteCfg.Key.ConfigPath);
        }
        else if (fileName == languageFileName)
        {
            int index = RemoteCfg.GetString(RemoteCfg.Key.ConfigPath).LastIndexOf('/');
            return RemoteCfg.GetString(RemoteCfg.Key.ConfigPath).Substring(0, index) +"/"+ languageFileName;
        }
        else
        {
            if (fileName.Contains("Preview/"))
            {
                return RemoteCfg.GetString(RemoteCfg.Key.DataPath) + fileName;
            }
            else
            {
                if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
                {
                    string[] midi_raw = RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_MIDI_Path);
                    if (instance.retry_times <= 1)
                    {
                        return midi_raw[0] + fileName;
                    }
                    else if (instance.retry_times >= 2 && instance.retry_times <= 3)
                    {
                        return midi_raw[1] + fileName;
                    }
                    else
                    {
                        return midi_raw[2] + fileName;
                    }
                }
                else
                {
                    string[] mp3_raw = RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_BPM_Path);
                    if (instance.retry_times <= 1)
                    {
                        return mp3_raw[0] + fileName;
                    }
                    else if (instance.retry_times >= 2 && instance.retry_times <= 3)
                    {
                        return mp3_raw[1] + fileName;
                    }
                    else
                    {
                        return mp3_raw[2] + fileName;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the song file and its MIDI counterpart, whichever exist.
    /// </summary>
    public static void DeleteLocalFile(string fileName)
    {
        var info = new FileInfo(LocalPath(fileName));
        if (info.Exists) info.Delete();
        info = new FileInfo(Util.SongToMidi(LocalPath(fileName)));
        if (info.Exists) info.Delete();
    }

    public static string LocalPath(string fileName)
    {
        return Application.persistentDataPath + "/" + fileName;
    }

    public static string StreamingURL()
    {
        string path = "file://" + Application.streamingAssetsPath + "/";
        // The jar URL form for reading streaming assets from inside an Android package.
        path = "jar:file://" + Application.dataPath + "!/assets/";
        return path;
    }


    /// <summary>
    /// Works like DownloadMp3Data but without retries. For the first bundled song, a 30s/ or 60s/
    /// subfolder is chosen from the first MIDI path, even when MIDI is off.
    /// </summary>
    IEnumerator IECopyMp3FileStreaming(string fileName)
    {
        string path = StreamingURL();
        if (fileName == alreadySongs[0])
        {
            if (RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_MIDI_Path)[0].Contains("MIDI_30s"))
            {
                path += "30s/";
            }
            else if (RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_MIDI_Path)[0].Contains("MIDI_60s"))
            {
                path += "60s/";
            }
        }
        WWW wwwTemp = new WWW(path + fileName);
        yield return wwwTemp;
        if (wwwTemp.error == null)
        {
            FILE_DATA_STATUS stt = SaveFileBinary(wwwTemp.bytes, fileName);
            if (stt == FILE_DATA_STATUS.READY && RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
            {
                fileName = Util.SongToMidi(fileName);
                wwwTemp = new WWW(path + fileName);
                yield return wwwTemp;
                if (wwwTemp.error == null)
                {
                    currentFileStatus = SaveFileBinary(wwwTemp.bytes, fileName);
                }
                else
                {
                    this.currentFileStatus = FILE_DATA_STATUS.ERROR;
                }
            }
            else
                this.currentFileStatus = stt;
        }
        else
            this.currentFileStatus = FILE_DATA_STATUS.ERROR;
    }

    public void ClearSongData()
    {
        foreach (Item s in songList.Values)
        {
            DeleteLocalFile(s.path);
        }
    }
}
