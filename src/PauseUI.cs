/*
 * Resumes the game: restores the time scale and music volume, seeks the music to the paused time,
 * and restarts it with SmoothPlay.
 */
using UnityEngine;

public class PauseUI : MonoBehaviour
{
    public void Resume()
    {
        Time.timeScale = 1;
        SuperpoweredSDK.instance.SetVolume(Configuration.instance.MusicIsOn() ? 1 : 0);
        SuperpoweredSDK.instance.SetPosition(GameController.controller.pauseTime);
        SuperpoweredSDK.instance.SmoothPlay(0.5f);
        gameObject.SetActive(false);
    }
}
