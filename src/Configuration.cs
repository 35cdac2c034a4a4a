/*
 * Holds app-wide settings in one persisting instance. The first Configuration to wake becomes the
 * static instance, survives scene loads and loads its flag fields from PlayerPrefs in
 * InitSettings, and later copies destroy themselves. The static helpers read or write PlayerPrefs
 * directly on each call, so all of them except SetTutorialAdOn work without the instance. Keys and
 * defaults here set first-run behaviour, such as tutorial mode while PlayCount is still zero.
 */
using System;
using UnityEngine;

public class Configuration : MonoBehaviour
{
    public enum FreeGifts
    {
        NONE,
        SHOW,
        CLOSE
    }

    public static Configuration instance;

    [HideInInspector]
    public bool isTutorial;
    [HideInInspector]
    public bool isDebug;
    [HideInInspector]
    public bool isAutoPlay;
    [HideInInspector]
    public bool isSuperpowered;
    [HideInInspector]
    public bool isNoAds;
    [HideInInspector]
    public bool gameloaded;
    public AnimationCurve defaultCurve;
    [HideInInspector]
    public int forceTheme = -1;
    [HideInInspector]
    public FreeGifts showFreeGifts;
    public int diamondsVideoBonus = 10;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            InitSettings();
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    public void InitSettings()
    {
        isDebug = PlayerPrefs.GetInt("IsDebug", 0) == 1;
        // Defaults to on when the key is absent, unlike the other flags.
        isSuperpowered = PlayerPrefs.GetInt("IsSuperpowered", 1) == 1;
        isAutoPlay = PlayerPrefs.GetInt("isAutoPlay", 0) == 1;
        forceTheme = PlayerPrefs.GetInt("ForceTheme", -1);
        isNoAds = PlayerPrefs.GetInt("noads", 0) == 1;
        // True only when PlayCount was 0 at load; GameCompletedUI and SetTutorialAdOn clear it for
        // the rest of the session.
        isTutorial = PlayerPrefs.GetInt("PlayCount", 0) == 0;
    }

    public bool MusicIsOn()
    {
        return PlayerPrefs.GetInt("music", 1) == 1;
    }

    public bool SoundIsOn()
    {
        return PlayerPrefs.GetInt("sound", 1) == 1;
    }

    public void AddNoAds()
    {
        // Hides the current banner as well as recording the purchase for later sessions.
        AdsManager.instance.HideBanner();
        isNoAds = true;
        PlayerPrefs.SetInt("noads", 1);
    }

    // no interstitial right after the tutorial run, the first play ever
    public static bool isAdAvailable()
    {
        // Example: PlayCount 1, only the tutorial run, gives false; PlayCount 2 gives true.
        return PlayerPrefs.GetInt("PlayCount", 0) > 1;
    }

    // the first interstitial ends the tutorial
    public static void SetTutorialAdOn()
    {
        // Requires a Configuration to have woken first, because instance is null before that.
        instance.isTutorial = false;
    }

    public static bool isAdmin()
    {
        return PlayerPrefs.GetInt("IsAdmin", 0) == 1;
    }

    public static string GetDataVersion()
    {
        return PlayerPrefs.GetString("DataVersion", "1.0");
    }

    public static string GetLanguageVersion()
    {
        return PlayerPrefs.GetString("LanguageVersion", RemoteCfg.LanguageVersion_Local);
    }

    public static void SetLanguageVersion(string version)
    {
        PlayerPrefs.SetString("LanguageVersion", version);
    }

    public static string GetLanguageID()
    {
        return PlayerPrefs.GetString("LanguageID", string.Empty);
    }

    public static void SetLanguageID(string id)
    {
        PlayerPrefs.SetString("LanguageID", id);
    }

    public static int GetDailyGiftNumber()
    {
        return PlayerPrefs.GetInt("dailygift_number", -1);
    }

    public static string GetDailyGiftDate()
    {
        string date = PlayerPrefs.GetString("dailygift_date");
        // Treats a missing date as one day before now, written as text in the current culture's
        // format.
        return string.IsNullOrEmpty(date) ? DateTime.Now.AddDays(-1).ToString() : date;
    }

    public static void SetDailyGift(int number, string date)
    {
        PlayerPrefs.SetInt("dailygift_number", number);
        PlayerPrefs.SetString("dailygift_date", date);
    }

    public static string GetGiftTime(string key)
    {
        // A missing key reads as a fixed time far in the past, formatted with the current culture
        // like the other saved times.
        return PlayerPrefs.GetString(key, new DateTime(2000, 1, 1).ToString());
    }

    public static void SetGiftTime(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static void SetFreeAddSongOff()
    {
        PlayerPrefs.SetInt("FreeAddSong", 0);
    }

    public static bool IsFreeAddSong()
    {
        // On by default; SetFreeAddSongOff turns it off, and nothing here sets it back.
        return PlayerPrefs.GetInt("FreeAddSong", 1) == 1;
    }
}
