/*
 * Shows the song-complete screen. On enable it records results for the song in Spawner.s (score
 * report, best stars, perfect streak, diamonds earned), fills the score, best, diamond and star
 * displays, then checks achievements and the rate prompt. PrepareNext picks the first locked ball
 * and a random locked song to offer for a rewarded video. The matching VideoCompleted methods
 * unlock the offered item and then replay or load that song. The diamond label is refreshed every
 * frame from the controller, so it follows the doubling done by X2DiamondFinish.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameCompletedUI : MonoBehaviour
{
    public Text scoreText;
    public Text bestText;
    public Text diamondText;
    public GameObject[] stars;
    public GameObject unlockBall;
    public GameObject nextSong;
    public Text nextSongText;

    int nextBallID = -1;
    Item nextSongItem;

    void OnEnable()
    {
        GameController gc = GameController.controller;
        Item song = Spawner.s.song;
        TopBar.instance.ToggleScore(false);
        UIController.ui.gameui.SetActive(false);
        // Reports only when the score beats the saved best read at this point.
        if (gc.score > CoreData.GetBestScore(song.path))
        {
            CoreUser.instance.ReportScore(gc.score, song.path);
        }
        CoreData.SetBestStars(gc.stars, song.path);
        if (gc.perfectCountMax > PlayerPrefs.GetInt("perfect_count", 0))
        {
            PlayerPrefs.SetInt("perfect_count", gc.perfectCountMax);
        }
        if (gc.diamond > 0)
        {
            // Credits the diamonds earned in play; the X2 reward later credits the same amount a
            // second time.
            TopBar.instance.UpdateDiamond(gc.diamond, Income_Type.GAMEPLAY);
        }
        scoreText.text = gc.score.ToString();
        bestText.text = CoreData.GetBestScore(song.path).ToString();
        diamondText.text = "+" + gc.diamond;
        for (int i = 0; i < stars.Length; i++)
        {
            // Example: 2 stars with three star objects shows the first two.
            stars[i].SetActive(i < gc.stars);
        }
        if (Configuration.instance.isTutorial)
        {
            AnalyticHelper.Tutorial("tutorial_finish", AnalyticHelper.instance.playDuration, gc.score, gc.stars, gc.replayCount, PlayerPrefs.GetInt("retry", 0));
            // Clearing the flag keeps a second finish in the same session from logging the
            // tutorial again.
            Configuration.instance.isTutorial = false;
        }
        PrepareNext();
        AchievementObj.CheckTypes(new AchievementType[] {
            AchievementType.SCORE_100, AchievementType.SCORE_250, AchievementType.SCORE_500, AchievementType.SCORE_1000,
            AchievementType.STARS_1, AchievementType.STARS_10, AchievementType.STARS_ALL,
            AchievementType.UNLOCK_SONG_5, AchievementType.UNLOCK_SONG_10, AchievementType.UNLOCK_SONG_ALL,
            AchievementType.RETRY_50, AchievementType.RETRY_100, AchievementType.REVIVE_20, AchievementType.REVIVE_50,
            AchievementType.PERFECT_10 });
        RateUs.CheckAndOpenRate();
    }

    void PrepareNext()
    {
        nextBallID = -1;
        // Starts from 1, so ball 0 is never offered, and stops at the first locked id.
        for (int i = 1; i < CoreData.instance.ballGradient.Length && nextBallID < 0; i++)
        {
            if (!CoreData.IsOpenBall(i))
            {
                nextBallID = i;
            }
        }
        unlockBall.SetActive(nextBallID >= 0);
        if (nextBallID >= 0)
        {
            unlockBall.transform.Find("Container/Ball").GetComponent<MeshRenderer>().material = Util.GetBallMaterial(nextBallID);
        }
        nextSongItem = CoreData.instance.GetRandomSong();
        nextSong.SetActive(nextSongItem != null);
        if (nextSongItem != null)
        {
            nextSongText.text = nextSongItem.name;
        }
    }

    public void Replay()
    {
        SoundManager.instance.PlayGameButton();
        PlayerPrefs.SetInt("retry", PlayerPrefs.GetInt("retry", 0) + 1);
        AnalyticHelper.Song(SONG_STATUS.song_retry, Spawner.s.song, 0, PlayerPrefs.GetInt("retry", 0), SONG_PLAY_COST.None);
        // A replay started here resets the continue count.
        GameController.controller.replayCount = 0;
        gameObject.SetActive(false);
        GameController.controller.GamePrepare();
    }

    public void Home()
    {
        SoundManager.instance.PlayGameButton();
        SceneManager.LoadScene("Home");
    }

    public void NextBall_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL);
    }

    public void NextSong_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG);
    }

    public void NextBall_VideoCompleted()
    {
        CoreData.SetOpenBall(nextBallID, 0, true);
        // SetOpenBall has just selected the new ball, so its material goes onto the live ball
        // before the replay.
        Ball.b.mr.material = Util.GetBallMaterial(CoreData.GetSelectedBall());
        Replay();
    }

    public void NextSong_VideoCompleted()
    {
        CoreData.instance.SetOpenSong(nextSongItem.path, 0, true);
        Util.GoToGamePlay(nextSongItem.path);
    }

    public void X2DiamondFinish()
    {
        // Credits the base amount, then doubles the stored figure for the label. Example: 10
        // earned pays 10 on enable and 10 here, and the label shows +20.
        TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.VIDEO_X2);
        GameController.controller.diamond *= 2;
    }

    // The X2Diamond popup doubles the diamonds too, so the count shown follows the controller.
    void Update()
    {
        diamondText.text = "+" + GameController.controller.diamond;
    }
}
