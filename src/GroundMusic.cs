using System.Collections;
using System.IO;
using UnityEngine;

public class GroundMusic : MonoBehaviour
{
    bool isPlaying;
    Coroutine loading;

    // Plays the song on the home screen: its file when it is on the device, else its preview on the server.
    public void PlaySong(Item song)
    {
        isPlaying = true;
        SuperpoweredSDK.instance.LoadMusic(SongPath(song.path), false, true);
        if (loading != null)
        {
            StopCoroutine(loading);
        }
        loading = StartCoroutine(PlayAfterLoad());
    }

    string SongPath(string path)
    {
        if (RemoteFilesData.instance.IsLocalSong(path))
        {
            return path;
        }
        string localPath = RemoteFilesData.LocalPath(path);
        if (File.Exists(localPath))
        {
            return localPath;
        }
        return RemoteFilesData.RemotePath("Preview/" + path);
    }

    IEnumerator PlayAfterLoad()
    {
        float timeout = 5f;
        while (!SuperpoweredSDK.instance.IsReady() && timeout > 0)
        {
            timeout -= Time.unscaledDeltaTime;
            yield return null;
        }
        if (SuperpoweredSDK.instance.IsReady())
        {
            ResumeMusic();
        }
    }

    // smooth: fades out and ends the home music (leaving for play); else only pauses it (a video shows)
    public void StopMusic(bool smooth = true)
    {
        if (smooth)
        {
            isPlaying = false;
            SuperpoweredSDK.instance.SmoothStop(0.5f);
        }
        else
        {
            SuperpoweredSDK.instance.PauseMusic();
        }
    }

    public void ResumeMusic()
    {
        if (isPlaying)
        {
            SuperpoweredSDK.instance.SetVolume(Configuration.instance.MusicIsOn() ? 1 : 0);
            SuperpoweredSDK.instance.SmoothPlay(0.5f);
        }
    }
}
