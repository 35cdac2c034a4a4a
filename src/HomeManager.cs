/*
 * Drives the home screen. On start it records the location, loads the banner, subscribes to
 * language changes, fills the settings and badge texts, and plays the current song. It then opens
 * the daily gift popup or, while free gifts are still unset, the free gifts popup. Its buttons
 * switch between the home, achievements and leaderboard panels and flip the music and sound
 * settings kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeManager : MonoBehaviour
{
    public static HomeManager instance;
    public GroundMusic groundMusic;
    public BallList ballList;

    public GameObject home;
    public GameObject achievements;
    public GameObject leaderBoard;
    public GameObject videoDiamondBtn;
    public Text badgeText;
    public Text musicText;
    public Text soundText;

    void Awake()
    {
        // Set in Awake so it is in place before any Start reads it.
        instance = this;
    }

    void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.HOME);
        AdsManager.instance.LoadBanner();
        // Removed again in OnDestroy, so the event does not keep calling into this screen once it
        // is destroyed.
        LocalizationManager.instance.OnLanguageChange += LanguageHasChanged;
        videoDiamondBtn.SetActive(RemoteCfg.GetBool(RemoteCfg.Key.Enable_VideoDiamondAtHome));
        UpdateSettings();
        UpdateBadgeCount();
        groundMusic.PlaySong(CoreData.instance.GetCurrentSong());
        // A non-negative active day means a daily gift is waiting, and it takes priority over the
        // free gifts popup.
        if (DailyGift.GetActiveDay() >= 0)
        {
            Util.ShowPopUp("DailyGift");
        }
        else if (Configuration.instance.showFreeGifts == Configuration.FreeGifts.NONE)
        {
            // the free gifts open by themselves once a session
            Configuration.instance.showFreeGifts = Configuration.FreeGifts.SHOW;
            FreeVideo.ShowPopUp();
        }
    }

    void OnDestroy()
    {
        LocalizationManager.instance.OnLanguageChange -= LanguageHasChanged;
    }

    // the texts set here and in the lists, in the language chosen
    void LanguageHasChanged()
    {
        UpdateSettings();
        SongList.instance.ReloadSongs();
        ballList.UpdateBalls();
        ThemeList.instance.UpdateThemes();
    }

    // the achievements ready to claim
    public void UpdateBadgeCount()
    {
        // With three achievements, two of them UNLOCK, the badge shows 2; with none it is hidden.
        int count = 0;
        foreach (AchievementObj obj in CoreData.instance.achievementList)
        {
            if (obj.status == AchievementStatus.UNLOCK)
            {
                count++;
            }
        }
        badgeText.text = count.ToString();
        badgeText.gameObject.SetActive(count > 0);
    }

    public void ShowAchievements()
    {
        SoundManager.instance.PlayGameButton();
        home.SetActive(false);
        achievements.SetActive(true);
    }

    public void ShowHome()
    {
        achievements.SetActive(false);
        leaderBoard.SetActive(false);
        home.SetActive(true);
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.HOME);
    }

    public void Music_Click()
    {
        SoundManager.instance.PlayGameButton();
        // Writes 0 when music is on and 1 when it is off, flipping the stored setting. The volume
        // is then set from MusicIsOn, read after the write.
        PlayerPrefs.SetInt("music", Configuration.instance.MusicIsOn() ? 0 : 1);
        SuperpoweredSDK.instance.SetVolume(Configuration.instance.MusicIsOn() ? 1 : 0);
        UpdateSettings();
    }

    public void Sound_Click()
    {
        // Flips the stored sound setting the same way as the music one.
        PlayerPrefs.SetInt("sound", Configuration.instance.SoundIsOn() ? 0 : 1);
        SoundManager.instance.PlayGameButton();
        UpdateSettings();
    }

    void UpdateSettings()
    {
        // Runs on start, after each toggle and on each language change, so the labels follow both
        // the setting and the language.
        musicText.text = LocalizationManager.instance.GetLocalizedValue(Configuration.instance.MusicIsOn() ? "MUSIC_ON" : "MUSIC_OFF");
        soundText.text = LocalizationManager.instance.GetLocalizedValue(Configuration.instance.SoundIsOn() ? "SOUND_ON" : "SOUND_OFF");
    }
}
