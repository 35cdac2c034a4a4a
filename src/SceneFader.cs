/*
 * Shows the loading screen while scenes change. In the Init scene it waits for the remote config,
 * starts the song config and achievement updates, and loads Home once the remote files are ready.
 * FadeTo selects a song and stops the home music. For a remote song it then waits for the
 * download, showing a percentage, before loading notes and music and switching scene; on a
 * download error it shows a message and stays put.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneFader : MonoBehaviour
{
    public static SceneFader instance;
    public GameObject overlay;
    public GameObject loading;
    public Text progressText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (SceneManager.GetActiveScene().name == "Init")
        {
            StartCoroutine(LoadGame());
        }
    }

    IEnumerator LoadGame()
    {
        loading.SetActive(true);
        // Polled each frame; loaded is set even when the fetch fails, so this wait ends once
        // EndLoad has run.
        while (!RemoteCfg.loaded)
        {
            yield return null;
        }
        RemoteFilesData.instance.LoadSongConfig();
        CoreData.instance.UpdateAchievement();
        // True on the first run, when no Session_ID key has been stored yet.
        AnalyticHelper.instance.GameLoaded(!PlayerPrefs.HasKey("Session_ID"));
        while (!RemoteFilesData.instance.IsReady())
        {
            yield return null;
        }
        Configuration.instance.gameloaded = true;
        SceneManager.LoadScene("Home");
    }

    public void FadeTo(string scene, string songID)
    {
        CoreData.instance.SetCurrentSong(songID);
        if (HomeManager.instance != null)
        {
            HomeManager.instance.groundMusic.StopMusic();
        }
        StartCoroutine(LoadSong(scene, songID));
    }

    IEnumerator LoadSong(string scene, string songID)
    {
        loading.SetActive(true);
        // A local song loads straight from its ID, a remote one from its downloaded local path.
        string path = songID;
        if (!RemoteFilesData.instance.IsLocalSong(songID))
        {
            path = RemoteFilesData.LocalPath(songID);
            if (RemoteFilesData.instance.IsNewData(songID))
            {
                RemoteFilesData.instance.PrepareRemoteData(songID);
            }
            while (RemoteFilesData.instance.currentFileStatus != FILE_DATA_STATUS.READY && RemoteFilesData.instance.currentFileStatus != FILE_DATA_STATUS.ERROR)
            {
                // A progress of 0.42 shows as 42%.
                progressText.text = (int)(RemoteFilesData.instance.GetProgress() * 100) + "%";
                yield return null;
            }
            if (RemoteFilesData.instance.currentFileStatus == FILE_DATA_STATUS.ERROR)
            {
                loading.SetActive(false);
                SetError(RemoteFilesData.instance.GetError() ?? LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG"));
                yield break;
            }
        }
        progressText.text = "100%";
        RemoteFilesData.instance.LoadCurrentNoteData();
        SuperpoweredSDK.instance.LoadMusic(path);
        // Waits at most 5 seconds of unscaled time, so a zero time scale cannot stall it. The
        // scene loads even if the music is not ready; only the length update is skipped.
        float timeout = 5f;
        while (!SuperpoweredSDK.instance.IsReady() && timeout > 0)
        {
            timeout -= Time.unscaledDeltaTime;
            yield return null;
        }
        if (SuperpoweredSDK.instance.IsReady())
        {
            SuperpoweredSDK.instance.UpdateMusicLength();
        }
        SceneManager.LoadScene(scene);
    }

    public void SetError(string msg)
    {
        Util.ShowMessage(msg, 0);
    }

    public void ShowOverlay()
    {
        overlay.SetActive(true);
    }

    public void HideOverlay()
    {
        overlay.SetActive(false);
    }
}
