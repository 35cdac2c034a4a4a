/*
 * Stores player progress in PlayerPrefs and answers questions about it: unlocked songs, balls and
 * themes, diamonds, best scores and stars, the selected theme and ball, and per-song versions. It
 * is a persisting single instance like Configuration. It reads the song catalogue from
 * RemoteFilesData.instance, which must be ready before the song methods run. A song's unlock state
 * is saved under a key equal to its path. Ball and theme ids are saved as comma-separated lists
 * through GetList and AddToList. A cached count of open songs lives in opened_song_total.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoreData : MonoBehaviour
{
    public static CoreData instance;

    public List<AchievementObj> achievementList;
    public Gradient[] ballGradient;

    /// <summary>
    /// The chosen song path; it is null until SetCurrentSong and may name a song missing from both
    /// lists.
    /// </summary>
    string currentSong;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    public Item GetCurrentSong()
    {
        // Falls back to the first open catalogue song when no song is chosen or the chosen path is
        // in neither list, and returns null if no song is open.
        if (currentSong != null)
        {
            if (RemoteFilesData.instance.songList.ContainsKey(currentSong))
                return RemoteFilesData.instance.songList[currentSong];
            if (RemoteFilesData.instance.localSongList.ContainsKey(currentSong))
                return RemoteFilesData.instance.localSongList[currentSong];
        }
        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            if (GetSongType(song.path, song.type) == SONGTYPE.OPEN)
                return song;
        }
        return null;
    }

    public void SetCurrentSong(string path)
    {
        currentSong = path;
    }

    public Item GetRandomSong()
    {
        List<Item> songs = new List<Item>();
        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            // Picks only among songs that are not open yet, so the result is something to unlock;
            // returns null when every song is open.
            if (GetSongType(song.path, song.type) != SONGTYPE.OPEN)
                songs.Add(song);
        }
        if (songs.Count == 0)
            return null;
        return songs[Random.Range(0, songs.Count)];
    }

    // an empty saved type (a restored backup of a new player) is the catalogue's type
    public static SONGTYPE GetSongType(string path, string type)
    {
        string saved = PlayerPrefs.GetString(path, type);
        // Example: with no saved key or a saved empty string, the catalogue type is parsed; a
        // saved "OPEN" gives SONGTYPE.OPEN. A string that names no SONGTYPE member makes
        // Enum.Parse throw.
        return (SONGTYPE)System.Enum.Parse(typeof(SONGTYPE), saved == "" ? type : saved);
    }

    public void SetOpenSong(string path, int price = -1, bool checkAchievement = false)
    {
        Dictionary<string, Item> songList = RemoteFilesData.instance.songList;
        // Counted before the write, so the total rises only when a catalogue song moves from
        // locked to open; a repeat unlock or a path outside songList leaves it unchanged.
        int total = SongUnlockCount();
        if (songList.ContainsKey(path) && GetSongType(path, songList[path].type) != SONGTYPE.OPEN)
            total++;
        PlayerPrefs.SetString(path, SONGTYPE.OPEN.ToString());
        PlayerPrefs.SetInt("opened_song_total", total);
        // A price of 0 or the default -1, as used for video or free unlocks, logs no purchase.
        if (price > 0)
            AnalyticHelper.Item_Buy(Buy_Type.SONG, songList.ContainsKey(path) ? songList[path].name : path, price, path);
        AppsFlyerInit.TrackLvl();
        if (checkAchievement)
            AchievementObj.CheckTypes(new AchievementType[] { AchievementType.UNLOCK_SONG_5, AchievementType.UNLOCK_SONG_10, AchievementType.UNLOCK_SONG_ALL });
    }

    public static int SongUnlockCount()
    {
        int total = PlayerPrefs.GetInt("opened_song_total", 0);
        // Zero is read as not yet computed, so the count is rebuilt from the catalogue; if no song
        // is open it stays 0 and is rebuilt on every call.
        if (total == 0)
        {
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                if (GetSongType(song.path, song.type) == SONGTYPE.OPEN)
                    total++;
            }
            PlayerPrefs.SetInt("opened_song_total", total);
        }
        return total;
    }

    public static bool CheckNewChallenge()
    {
        return SongUnlockCount() >= RemoteCfg.GetInt(RemoteCfg.Key.Unlock_NewChallenge);
    }

    public int GetDiamonds()
    {
        // A new player starts with 15 diamonds.
        return PlayerPrefs.GetInt("diamonds", 15);
    }

    public void SetDiamonds(int diamonds)
    {
        PlayerPrefs.SetInt("diamonds", diamonds);
    }

    public static int GetBestScore(string path)
    {
        return PlayerPrefs.GetInt("bestscore" + path, 0);
    }

    public static void SetBestScore(int score, string path)
    {
        if (score > GetBestScore(path))
        {
            PlayerPrefs.SetInt("bestscore" + path, score);
            // bestscoreTotal is the sum over the current catalogue and is recomputed only when one
            // song's best improves.
            int total = 0;
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                total += GetBestScore(song.path);
            }
            PlayerPrefs.SetInt("bestscoreTotal", total);
        }
    }

    public static int GetBestStars(string path)
    {
        return PlayerPrefs.GetInt("beststars" + path, 0);
    }

    public static void SetBestStars(int stars, string path)
    {
        if (stars > GetBestStars(path))
            PlayerPrefs.SetInt("beststars" + path, stars);
    }

    public static int GetSelectedTheme(string path)
    {
        // A forced theme overrides every per-song choice.
        if (Configuration.instance.forceTheme >= 0)
            return Configuration.instance.forceTheme;
        // Uses the per-song choice first, then the last theme chosen anywhere, then theme 0.
        return PlayerPrefs.GetInt("selected_theme" + path, PlayerPrefs.GetInt("selected_theme", 0));
    }

    public void SetSelectedTheme(int theme)
    {
        // Needs a current song; if GetCurrentSong returns null, reading its path throws.
        PlayerPrefs.SetInt("selected_theme" + GetCurrentSong().path, theme);
        PlayerPrefs.SetInt("selected_theme", theme);
        AnalyticHelper.ChangeTheme(theme);
    }

    public void SetSelectedThemeBySong(string path, bool random)
    {
        int theme = PlayerPrefs.GetInt("selected_theme", 0);
        if (random)
        {
            // A random pick draws only from unlocked themes, where 0 and 1 are unlocked by
            // default.
            List<int> themes = GetList("themes", "0,1");
            theme = themes[Random.Range(0, themes.Count)];
        }
        PlayerPrefs.SetInt("selected_theme" + path, theme);
    }

    public static bool IsOpenTheme(int id)
    {
        return GetList("themes", "0,1").Contains(id);
    }

    public static void SetOpenTheme(int id)
    {
        AddToList("themes", "0,1", id);
    }

    public static int GetSelectedBall()
    {
        return PlayerPrefs.GetInt("selected_ball", 0);
    }

    public static void SetSelectedBall(int id)
    {
        PlayerPrefs.SetInt("selected_ball", id);
        AnalyticHelper.ChangeBall(id);
    }

    public static bool IsOpenBall(int id)
    {
        return GetList("balls", "0").Contains(id);
    }

    public static void SetOpenBall(int id, int price = -1, bool checkAchievement = false)
    {
        AddToList("balls", "0", id);
        // Unlocking a ball also selects it.
        SetSelectedBall(id);
        if (price > 0)
            AnalyticHelper.Item_Buy(Buy_Type.BALL, "Ball " + id, price, id.ToString());
        if (checkAchievement)
            AchievementObj.CheckTypes(new AchievementType[] { AchievementType.UNLOCK_BALL_5, AchievementType.UNLOCK_BALL_10, AchievementType.UNLOCK_BALL_ALL });
    }

    public static int GetSongVersion(string path)
    {
        return PlayerPrefs.GetInt("version" + path, 0);
    }

    public static void SetSongVersion(string path, int version)
    {
        PlayerPrefs.SetInt("version" + path, version);
    }

    public void UpdateAchievement()
    {
        foreach (AchievementObj obj in achievementList)
        {
            obj.UpdateStatus(true);
        }
    }

    // a saved list of ids, comma-separated; an empty one (a restored backup of a new player) is the default
    static List<int> GetList(string key, string defaultValue)
    {
        List<int> list = new List<int>();
        string saved = PlayerPrefs.GetString(key);
        // Example: with the default "0", a missing or empty key gives [0]; a saved "0,3,x" gives
        // [0,3] because parts that do not parse are skipped.
        if (string.IsNullOrEmpty(saved))
            saved = defaultValue;
        foreach (string id in saved.Split(','))
        {
            int value;
            if (int.TryParse(id, out value))
                list.Add(value);
        }
        return list;
    }

    static void AddToList(string key, string defaultValue, int id)
    {
        List<int> list = GetList(key, defaultValue);
        // Duplicates are not written; the first add also saves the default ids, because the list
        // starts from them.
        if (!list.Contains(id))
        {
            list.Add(id);
            PlayerPrefs.SetString(key, string.Join(",", list));
        }
    }
}
