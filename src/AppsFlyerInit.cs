/*
 * Sends named analytics events through one private funnel, LogEvent, which prints them to the
 * Unity log when Configuration.isAdmin() is true and otherwise forwards them to AnalyticHelper and
 * AppsFlyer. The component keeps a single instance across scenes, and its Start sets up the
 * AppsFlyer SDK with the inspector key and the application identifier. The public Track methods
 * derive event names from the KEY values, adding suffixes for level, session or a running count.
 * Ad counts are kept in PlayerPrefs, so they survive restarts.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerInit : MonoBehaviour
{
    public string iosAppId;
    public string appsFlyerKey;

    public enum KEY
    {
        new_lvup,

        video_ads,
        interstitial_ads,
        video_ads_click,

        interstitial_ads_click,
        banner_ad_click,
        new_firstopen,

        new_session,
        lv_video,

        rv_impression,
        rv_finish,
        fs_impression,
        fs_finish
    };

    /// <summary>
    /// Shared, static parameter map that every AppsFlyer event in LogEvent sends.
    /// </summary>
    static Dictionary<string, string> param = new Dictionary<string, string>();

    public static AppsFlyerInit instance;
   
    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }
           
    void Start()
    {
        AppsFlyer.setAppsFlyerKey(appsFlyerKey);
        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.init(appsFlyerKey);
    }

    public static void TrackEvent(AppsFlyerInit.KEY k)
    {
        LogEvent(k.ToString());
        // A first-open event also reports the current level right away.
        if (k == AppsFlyerInit.KEY.new_firstopen)
            TrackLvl();
    }

    public static void TrackLvl()
    {
        // Level is the number of unlocked songs minus one. The branches are checked in order, so a
        // small song list whose Count-2 is 10 or less still gets the numbered name. For example, 4
        // unlocks gives "new_lvup_3".
        int level = CoreData.SongUnlockCount() - 1;

        if (level <= 10)
            LogEvent(AppsFlyerInit.KEY.new_lvup.ToString() + "_" + level.ToString());
        else if (level == RemoteFilesData.instance.songList.Count - 2)
            LogEvent(AppsFlyerInit.KEY.new_lvup.ToString() + "_maxminus2");
        else if (level == RemoteFilesData.instance.songList.Count)
            LogEvent(AppsFlyerInit.KEY.new_lvup.ToString() + "_max");
    }

    public static void TrackSong(Item song)
    {
        // Counts as a video level if the type is VIDEO, or if it is PUSH and CoreData resolves it
        // to OPEN.
        if (song.type == SONGTYPE.VIDEO.ToString() || (song.type == SONGTYPE.PUSH.ToString() && CoreData.GetSongType(song.path, song.type) == SONGTYPE.OPEN))
            LogEvent(AppsFlyerInit.KEY.lv_video.ToString());
    }

    public static void TrackAd(AppsFlyerInit.KEY k)
    {
        LogEvent(k.ToString());
        // Each ad event is sent twice: once plain, and once with a count suffix such as
        // "video_ads_5".
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString()));
    }

    public static void TrackAdBanner(AppsFlyerInit.KEY k)
    {
        LogEvent(k.ToString());
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString(), 5, 5));
    }

    public static void TrackSession(int session)
    {
        // Any session up to 10, including zero or negative values, gets its number; above that it
        // becomes "new_session_N".
        if (session <= 10)
            LogEvent(AppsFlyerInit.KEY.new_session.ToString() + "_" + session.ToString());
        else
            LogEvent(AppsFlyerInit.KEY.new_session.ToString() + "_N");
    }

    /// <summary>
    /// Increments and stores a count per key, then rounds it up to a multiple of N. With the
    /// defaults (N=5, max=15), counts 2–5 give "5", 6–10 give "10", 11–15 give "15" and 16 or more
    /// give "N". The first call always returns "1". Banner calls pass max=5, so their sixth event
    /// already gives "N".
    /// </summary>
    private static string GetCountNumber(string k, int N = 5 , int max = 15)
    {
        int count = PlayerPrefs.GetInt("COUNT_" + k, 0);
        count++;
        PlayerPrefs.SetInt("COUNT_" + k, count);

        if (count > 1)
        {
            if(k == AppsFlyerInit.KEY.new_session.ToString())
            {
                if (count > max)
                    return "N";
            }else
            {
                if (count > max)
                    return "N";
                else
                    count = ((count + N - 1) / N) * N;
            }
        }
        return count.ToString();
    }

    private static void LogEvent(string eventName)
    {
        if (Configuration.isAdmin())
            Debug.Log("AppflyerEvent: " + eventName);
        else
        {
            AnalyticHelper.FireString(eventName);
            AppsFlyer.trackRichEvent(eventName, param);
        }
    }
}
