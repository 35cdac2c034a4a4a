/*
 * Records player activity as named events. Simple helpers send only to Unity Analytics, while
 * LogEvent also queues a Firebase copy of each event and flushes the whole queue once FirebaseSDK
 * reports READY. Session tracking keeps a counter in PlayerPrefs. A new session starts on
 * GameLoaded and whenever the app resumes after more than sessionTimeMinutes away, and foreground
 * time is added up on each pause. SetCurrentLocation keeps the current screen or popup, which
 * GetDefaultParam(true) attaches as "location". Static helpers reach the singleton through
 * GetDefaultParam and Start_Session, so instance must exist before they run. On admin devices,
 * events are only printed to the console.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Firebase.Analytics;

public class AnalyticHelper : MonoBehaviour
{
    #region Instance
    public static AnalyticHelper instance;
    #endregion

    /// <summary>
    /// Every non-admin LogEvent call adds to this static list, which keeps call order and is
    /// emptied only by a flush once Firebase is ready.
    /// </summary>
    public static List<KeyValuePair<string, Parameter[]>> queueData = new List<KeyValuePair<string, Parameter[]>>();
    
    /// <summary>
    /// Loaded from the PlayerPrefs key "Session_ID" in GameLoaded; each increment is saved back at
    /// once, so the count survives restarts.
    /// </summary>
    public int sessionID { get; private set; }

    private LOCATION_NAME current_location;
    /// <summary>
    /// While this holds a value other than NONE, it overrides current_location in reports; setting
    /// it back to NONE returns reporting to the main location.
    /// </summary>
    private LOCATION_NAME current_popup;

    [HideInInspector]
    public float sessionDuration;
    [HideInInspector]
    public float playDuration;

    /// <summary>
    /// Set on every resume; the next pause measures foreground time from it.
    /// </summary>
    public System.DateTime startActiveTime;
    public System.DateTime lastActiveTime;
    /// <summary>
    /// A background gap longer than this many minutes counts as a new session.
    /// </summary>
    public float sessionTimeMinutes = 30f;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Gives the first resume check a starting point.
            lastActiveTime = System.DateTime.Now;
            DontDestroyOnLoad(gameObject);
        } else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    public void GameLoaded(bool isFirstGame = false)
    {
        // Reloads the stored counter before incrementing, so sessions keep counting across app
        // launches.
        sessionID = PlayerPrefs.GetInt("Session_ID", 0);
        IncreaseSession();
        if(isFirstGame)
        {
            AppsFlyerInit.TrackEvent(AppsFlyerInit.KEY.new_firstopen);
        }
    }

    /// <summary>
    /// Resets both durations and increments and saves the counter. Start_Session runs only from the
    /// second session on, e.g. a stored 0 becomes 1 with no session event, while 4 becomes 5 and is
    /// reported.
    /// </summary>
    void IncreaseSession()
    {
        sessionDuration = 0;
        playDuration = 0;
        sessionID++;
        PlayerPrefs.SetInt("Session_ID", sessionID);
        if(sessionID > 1)
        {
            Start_Session();
        }
    }

    public string GetCurrentLocation()
    {
        // An open popup takes priority over the underlying screen.
        if(current_popup == LOCATION_NAME.NONE)
            return current_location.ToString();
        return current_popup.ToString();
    }

    public void SetCurrentLocation(LOCATION_NAME location, bool isPopup = false)
    {
        if (isPopup)
            current_popup = location;
        else
        {
            current_location = location;
        }

        // A screen event is sent only while a popup is set, and it carries the location just
        // passed in.
        if (current_popup != LOCATION_NAME.NONE)
            Screen(location);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            lastActiveTime = System.DateTime.Now;
            // Adds the time since the last resume; for example, resuming at 10:00 and pausing at
            // 10:05 adds 300 seconds.
            sessionDuration += (float)(System.DateTime.Now - startActiveTime).TotalSeconds;
            PlayerPrefs.SetFloat("Session_Duration", sessionDuration);
            PlayerPrefs.SetFloat("Session_Play", playDuration);
        }
        else
        {
            // Example: paused at 10:00 and resumed at 10:45 gives 45 minutes, which is more than
            // 30, so a new session starts and its durations reset.
            float timeInActive = (float)(System.DateTime.Now - lastActiveTime).TotalMinutes;
            if(timeInActive > sessionTimeMinutes)
            {
                IncreaseSession();
                lastActiveTime = System.DateTime.Now;
            }
            // Restarted after the session check, so the next pause counts only this stretch in the
            // foreground.
            startActiveTime = System.DateTime.Now;
        }
    }

    public static void ButtonClick(FIRE_EVENT type)
    {
        // Goes only to Unity Analytics, with no Firebase copy and no queue.
        Analytics.CustomEvent(type.ToString());
    }

    public static void PreviewSong_Click(string songName)
    {
        string name = FIRE_EVENT.PreviewSong.ToString();
        // The song name is converted with Util.SongToBoardId before sending.
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "SongName", Util.SongToBoardId(songName) }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void ChangeBall(int ballid)
    {
        string name = FIRE_EVENT.Change_Ball.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "BallID", ballid }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void ChangeTheme(int themeid)
    {
        string name = FIRE_EVENT.Change_Theme.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "ThemeID", themeid }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void DownloadFailed(string downloadUrl, string error, int count)
    {
        // No location is attached; the event goes through LogEvent, so Firebase receives it too.
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("url", downloadUrl);
        param.Add("error", error);
        param.Add("retry_times", count);
        LogEvent("download_failed_new", param);
    }

    public static void NeedMore(string type)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("name", type);
        LogEvent("needmore", param);
    }

    public static void ScreenResult(string type)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("name", type);
        LogEvent("screen_result", param);
    }

    public static void FireString(string data)
    {
        LogEvent(data);
    }

    public static void FireEvent(FIRE_EVENT type, Dictionary<string, object> data = null)
    {
        if (data == null)
            Analytics.CustomEvent(type.ToString());
        else
            Analytics.CustomEvent(type.ToString(), data);
    }

    public static void FireNotifications(string id)
    {
        string name = FIRE_EVENT.Notifications_Click.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "ID", id }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void FacebookLogin(LOGIN_TYPE type)
    {
        string name = FIRE_EVENT.Facebook_Login.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "Type", type.ToString() }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void Rank_View(FIRE_EVENT type, string boardID)
    {
        string name = type.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "SongName", Util.SongToBoardId(boardID) }
        };
        Analytics.CustomEvent(name, param);
    }

    public static void LocalSongAdd(int type)
    {
        // 2 maps to "Video" and 3 to "Diamond"; any other value, including 1, is reported as
        // "Free".
        string typeName = "Free";
        if (type == 2)
            typeName = "Video";
        else if (type == 3)
            typeName = "Diamond";
     
        string name = FIRE_EVENT.LocalSong_Add.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "Type", typeName }
        };
        Analytics.CustomEvent(name, param);
    }

    // reward video
    public static void Rad(Click_Impression ci, VIDEOREWARD type)
    {
        Dictionary<string, object> param = GetDefaultParam(true);
        param.Add("reward", type.ToString());
        // The event name is "rad_" plus the enum name, e.g. "rad_click". The AppsFlyerInit.TrackAd
        // key is rv_impression only for impressions and rv_finish for every other value, including
        // click.
        LogEvent("rad_" + ci.ToString(), param);
        AppsFlyerInit.TrackAd(ci == Click_Impression.impression ? AppsFlyerInit.KEY.rv_impression : AppsFlyerInit.KEY.rv_finish);
    }
    // interstitial
    public static void Fad(Click_Impression ci)
    {
        Dictionary<string, object> param = GetDefaultParam(true);
        LogEvent("fad_" + ci.ToString(), param);
        // Same pattern as Rad, with no reward parameter and the fs_ keys.
        AppsFlyerInit.TrackAd(ci == Click_Impression.impression ? AppsFlyerInit.KEY.fs_impression : AppsFlyerInit.KEY.fs_finish);
    }
    // banner
    public static void Bad(Click_Impression ci)
    {
        Dictionary<string, object> param = GetDefaultParam(true);
        LogEvent("bad_" + ci.ToString(), param);
        // Only impressions reach AppsFlyerInit.TrackAdBanner, and they use the banner_ad_click
        // key.
        if(ci == Click_Impression.impression)
            AppsFlyerInit.TrackAdBanner(AppsFlyerInit.KEY.banner_ad_click);
    }
    /// <summary>
    /// IAP
    /// </summary>
    public static void IAP_Impression()
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        LogEvent("iap_" + Click_Impression.impression.ToString(), param);
    }

    public static void IAP_Click(string pack_id, string pack_name, string price)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("item_id", pack_id);
        param.Add("item_name", pack_name);
        param.Add("item_price", price);
        LogEvent("iap_" + Click_Impression.click.ToString(), param);
    }

    /// <summary>
    /// SONG
    /// </summary>
    public static void Song(SONG_STATUS st, Item song, float song_time = 0, int count = 0, SONG_PLAY_COST cost = SONG_PLAY_COST.None)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        // Remote songs report their path, name and unlock type; local songs report only the fixed
        // id "local_song".
        if (!RemoteFilesData.instance.IsLocalSong(song.path))
        {
            param.Add("song_id", song.path);
            param.Add("item_name", song.name);
            param.Add("song_unlock", song.type);
        }
        else
        {
            param.Add("song_id", "local_song");
        }
        
        // The song time is added only when positive, so leaving the default 0 omits it.
        if (song_time > 0)
        {
            param.Add("song_time", song_time);
        }
        // Retry and revival events add their count and cost as strings.
        if(st == SONG_STATUS.song_retry)
        {
            param.Add("retry_times", count.ToString());
            param.Add("retry_cost", cost.ToString());
        }
        if (st == SONG_STATUS.song_revival)
        {
            param.Add("revival_times", count.ToString());
            param.Add("revival_cost", cost.ToString());
        }
        LogEvent(st.ToString(), param);
        AppsFlyerInit.TrackSong(song);
    }
    /// <summary>
    /// Currency
    /// </summary>
    public static void Currency_Income(Income_Type income_type, float income_value)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("item_source", income_type.ToString());
        param.Add("item_value", income_value.ToString());
        LogEvent("currency_income", param);
    }
    /// <summary>
    /// Item
    /// </summary>
    public static void Item_Buy(Buy_Type item_type, string item_name, float item_value, string item_id = null)
    {
        Dictionary<string, object> param = GetDefaultParam(false);
        param.Add("item_type", item_type.ToString());
        param.Add("item_name", item_name);
        // Spending is logged as a negative value, e.g. 50 is sent as "-50".
        param.Add("item_value", (item_value * -1).ToString());
        if (!string.IsNullOrEmpty(item_id))
        {
            param.Add("item_id", item_id);
        }
        LogEvent("item_buy", param);
    }
    public static void Item_Usage(Buy_Type item_type, string item_name)
    {
        Dictionary<string, object> param = GetDefaultParam(true);
        // The enum goes in as an object; LogEvent turns it into text with ToString.
        param.Add("item_type", item_type);
        param.Add("item_name", item_name);
        LogEvent("item_usage", param);
    }
    /// <summary>
    /// TUTORIAL EVENT
    /// </summary>
    public static void Tutorial(string name, float total_time = 0, int score = 0, int stars = 0, int revival_times = 0, int retry_times = 0)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Only "tutorial_finish" carries results; other tutorial steps are sent with an empty
        // parameter set.
        if (name == "tutorial_finish")
        {
            param.Add("total_time", total_time);
            param.Add("score", score);
            param.Add("stars", stars);
            param.Add("revival_times", revival_times);
            param.Add("retry_times", retry_times);
        }
        LogEvent(name, param);
    }
    /// <summary>
    /// SCREEN EVENT
    /// </summary>
    public static void Screen(LOCATION_NAME name)
    {
        // Uses a fresh dictionary rather than GetDefaultParam, so screen events carry no location
        // field.
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("item_name", name);
        LogEvent("screen", param);
    }
    // LuckySpin
    public static void Lucky_Spin(int count)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("count", count);
        LogEvent("lucky_spin", param);
    }
    // Share
    public static void Share(Item song)
    {
        Dictionary<string, object> param = GetDefaultParam(true);
        param.Add("song_id", song.path);
        param.Add("item_name", song.name);
        param.Add("song_unlock", song.type);
        LogEvent("share", param);
    }
    #region Session Event
    public static void Start_Session()
    {
        // Reads sessionID from the singleton, so this needs instance to be set.
        AppsFlyerInit.TrackSession(instance.sessionID);
    }
    // Session Event
    public static void End_Session()
    {
        if (PlayerPrefs.HasKey("Session_Duration"))
        {

        }
    }
    #endregion
    public static Dictionary<string, object> GetDefaultParam(bool includeScreen = true)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Reads the singleton's location, so includeScreen as true needs instance to exist.
        if(includeScreen)
            param.Add("location", instance.GetCurrentLocation());
        return param;
    }
    static void LogEvent(string name, Dictionary<string, object> param = null)
    {
        // Admin devices only print a readable line and return, so nothing is sent or queued for
        // them.
        if (Configuration.isAdmin())
        {
            string data = "FirebaseEvent: " + name;
            if (param != null && param.Count > 0)
            {
                data += "{ ";
                foreach (KeyValuePair<string, object> entry in param)
                {
                    data += " " + entry.Key + " : \"" + entry.Value.ToString() + "\";";
                }
                data += " }";
            }
            Debug.Log(data);
            return;
        }
        // Unity Analytics receives the event right away, whether or not Firebase is ready.
        Analytics.CustomEvent(name, param);
        // Every value becomes a string Firebase parameter, e.g. a score of 120 is sent as "120";
        // with no parameters the array is empty.
        Parameter[] _param = new Parameter[param != null ? param.Count : 0];
        if (param != null && param.Count > 0)
        {
            int index = 0;
            foreach (KeyValuePair<string, object> entry in param)
            {
                _param[index] = new Parameter(entry.Key, entry.Value.ToString());
                index++;
            }
        }
        // Each event is queued first, then the whole queue is sent in order once Firebase is
        // READY, so events from before startup are not lost.
        queueData.Add(new KeyValuePair<string, Parameter[]>(name, _param));
        if (FirebaseSDK.firebaseStatus == FirebaseSDK.FirebaseStatus.READY)
        {
            foreach (KeyValuePair<string, Parameter[]> entry in queueData)
            {
                FirebaseAnalytics.LogEvent(entry.Key, entry.Value);
            }
            // Cleared after sending so no event is sent twice.
            queueData.Clear();
        }
    }
}
