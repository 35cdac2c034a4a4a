/*
 * Holds the game's tunable settings in a dictionary keyed by Key, with built-in defaults that a
 * Firebase Remote Config fetch can overwrite. LoadRemoteConfig starts a coroutine that waits for
 * FetchAndActivateAsync, copies each fetched value whose name parses to a Key already in the
 * dictionary, and converts it to the default's type. It then calls EndLoad, which applies a stored
 * neon tiles override and sets loaded. The static getters read through the single persistent
 * instance and convert the stored object to the type asked for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using Firebase.RemoteConfig;

public class RemoteCfg : MonoBehaviour
{
    /// <summary>
    /// Each name must match its Remote Config parameter name exactly, because fetched names are
    /// parsed into this enum. A key needs a default in RemoteDict, or fetched values for it are
    /// dropped.
    /// </summary>
    public enum Key
    {
        ConfigPath,
        DataPath,
        Songs_BPM_Path,
        Songs_MIDI_Path,
        DataVersion,
        LanguageVersion,
        Enable_MIDI,
        Enable_NeonTiles,
        Enable_VideoDiamondAtHome,

        Block_Total,
        Block_Span,
        Block_PerfectSize,
        Block_MinSize,
        Block_MaxSize,
        Block_DeltaSize,
        Block_PerfectTrigger,
        Block_BadTrigger,
        Block_MaxDistance,
        Block_MovingTime,
        Block_Sag,
        Block_EndlessMovingOnly,
        BallSpeed,
        JumpHeight,
        Distance_Interval,
        Distance_MinMax1,
        Distance_MinMax2,
        Distance_MinMax3,
        Distance_MinMax4,
        FingerSpeed,
        FingerSensitivity,
        CammeraFollowSpeed,
        Diamond_SpawnRate,
        UpSpeedScore,
        UpSpeedMax,
        FixLatency,

        Reborn_MaxReborn,
        Reborn_MinScore,
        Unlock_NewChallenge,
        RateAtPlayCount,
        RateAtScore,
        Price_Ball,
        Price_Upload_Song,

        Ad_DelayBeforeFirstFS,
        Ad_DelayBetweenFS,
        Ad_DelayBetweenRVAndFS,
        Ad_MaxGamesBetweenFS,

        LuckySpin_MaxSpin,
        LuckySpin_DecreaseProbability,
        LuckySpin_Item1,
        LuckySpin_Item2,
        LuckySpin_Item3,
        LuckySpin_Item5,

        DailyGift_Day1,
        DailyGift_Day2,
        DailyGift_Day3,
        DailyGift_Day4,
        DailyGift_Day5,

        Diamond_LOGIN_1ST,
        Diamond_FB_SHARE,
        Diamond_TWITTER_SHARE,
        Diamond_SCORE_100,
        Diamond_SCORE_250,
        Diamond_SCORE_500,
        Diamond_SCORE_1000,
        Diamond_STARS_1,
        Diamond_STARS_10,
        Diamond_STARS_ALL,
        Diamond_UNLOCK_SONG_5,
        Diamond_UNLOCK_SONG_10,
        Diamond_UNLOCK_SONG_ALL,
        Diamond_UNLOCK_BALL_5,
        Diamond_UNLOCK_BALL_10,
        Diamond_UNLOCK_BALL_ALL,
        Diamond_UNLOCK_THEME_2,
        Diamond_UNLOCK_THEME_ALL,
        Diamond_RETRY_50,
        Diamond_RETRY_100,
        Diamond_REVIVE_20,
        Diamond_REVIVE_50,
        Diamond_HIGHEST_SCORE,
        Diamond_PERFECT_10
    }

    public static RemoteCfg instance;
    /// <summary>
    /// Set by EndLoad whether or not the fetch succeeded; the SceneFader loading coroutine waits on
    /// it.
    /// </summary>
    public static bool loaded;
    public static string LanguageVersion_Local = "1.0";

    /// <summary>
    /// The runtime type of each default (bool, int, float or string) decides how a fetched value is
    /// converted, so 8 stays an int while 8f stays a float. The comma lists are split by
    /// GetStringArray, and the "min:max" strings hold two numbers split by a colon.
    /// </summary>
    public Dictionary<Key, object> RemoteDict = new Dictionary<Key, object>()
    {
        { Key.ConfigPath, "file://songs/songconfig.csv" },
        { Key.DataPath, "file://songs/" },
        { Key.Songs_BPM_Path, "file://songs/,file://songs/,file://songs/" },
        { Key.Songs_MIDI_Path, "file://songs/,file://songs/,file://songs/" },
        { Key.DataVersion, "1.0" },
        { Key.LanguageVersion, "1.0" },
        { Key.Enable_MIDI, false },
        { Key.Enable_NeonTiles, false },
        { Key.Enable_VideoDiamondAtHome, false },

        { Key.Block_Total, 8 },
        { Key.Block_Span, 8f },
        { Key.Block_PerfectSize, 0.3f },
        { Key.Block_MinSize, 1f },
        { Key.Block_MaxSize, 3f },
        { Key.Block_DeltaSize, 0.2f },
        { Key.Block_PerfectTrigger, 3 },
        { Key.Block_BadTrigger, 3 },
        { Key.Block_MaxDistance, 2f },
        { Key.Block_MovingTime, 1f },
        { Key.Block_Sag, 0.2f },
        { Key.Block_EndlessMovingOnly, 1 },
        { Key.BallSpeed, 8f },
        { Key.JumpHeight, 2f },
        { Key.Distance_Interval, 20 },
        { Key.Distance_MinMax1, "1:2" },
        { Key.Distance_MinMax2, "1:3" },
        { Key.Distance_MinMax3, "1:4" },
        { Key.Distance_MinMax4, "1:5" },
        { Key.FingerSpeed, 8f },
        { Key.FingerSensitivity, 3f },
        { Key.CammeraFollowSpeed, 0.3f },
        { Key.Diamond_SpawnRate, 5 },
        { Key.UpSpeedScore, 30 },
        { Key.UpSpeedMax, 1.5f },
        { Key.FixLatency, 0f },

        { Key.Reborn_MaxReborn, 2 },
        { Key.Reborn_MinScore, 5 },
        { Key.Unlock_NewChallenge, 5 },
        { Key.RateAtPlayCount, 5 },
        { Key.RateAtScore, 50 },
        { Key.Price_Ball, 100 },
        { Key.Price_Upload_Song, 50 },

        { Key.Ad_DelayBeforeFirstFS, 60 },
        { Key.Ad_DelayBetweenFS, 60 },
        { Key.Ad_DelayBetweenRVAndFS, 30 },
        { Key.Ad_MaxGamesBetweenFS, 3 },

        { Key.LuckySpin_MaxSpin, 3 },
        { Key.LuckySpin_DecreaseProbability, true },
        { Key.LuckySpin_Item1, 10 },
        { Key.LuckySpin_Item2, 20 },
        { Key.LuckySpin_Item3, 30 },
        { Key.LuckySpin_Item5, 50 },

        { Key.DailyGift_Day1, "10" },
        { Key.DailyGift_Day2, "20" },
        { Key.DailyGift_Day3, "B" },
        { Key.DailyGift_Day4, "30" },
        { Key.DailyGift_Day5, "S" },

        { Key.Diamond_LOGIN_1ST, 50 },
        { Key.Diamond_FB_SHARE, 10 },
        { Key.Diamond_TWITTER_SHARE, 10 },
        { Key.Diamond_SCORE_100, 10 },
        { Key.Diamond_SCORE_250, 20 },
        { Key.Diamond_SCORE_500, 50 },
        { Key.Diamond_SCORE_1000, 100 },
        { Key.Diamond_STARS_1, 10 },
        { Key.Diamond_STARS_10, 50 },
        { Key.Diamond_STARS_ALL, 100 },
        { Key.Diamond_UNLOCK_SONG_5, 20 },
        { Key.Diamond_UNLOCK_SONG_10, 50 },
        { Key.Diamond_UNLOCK_SONG_ALL, 100 },
        { Key.Diamond_UNLOCK_BALL_5, 20 },
        { Key.Diamond_UNLOCK_BALL_10, 50 },
        { Key.Diamond_UNLOCK_BALL_ALL, 100 },
        { Key.Diamond_UNLOCK_THEME_2, 20 },
        { Key.Diamond_UNLOCK_THEME_ALL, 100 },
        { Key.Diamond_RETRY_50, 20 },
        { Key.Diamond_RETRY_100, 50 },
        { Key.Diamond_REVIVE_20, 20 },
        { Key.Diamond_REVIVE_50, 50 },
        { Key.Diamond_HIGHEST_SCORE, 100 },
        { Key.Diamond_PERFECT_10, 30 }
    };

    void Awake()
    {
        // The first instance persists across scenes. Any later copy destroys itself, so the static
        // getters always read one dictionary.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    public void LoadRemoteConfig()
    {
        // Something must call this, or EndLoad directly, because only EndLoad sets loaded.
        StartCoroutine(IELoadRemoteConfig());
    }

    IEnumerator IELoadRemoteConfig()
    {
        Task<bool> task = FirebaseRemoteConfig.DefaultInstance.FetchAndActivateAsync();
        // Polls the task once per frame instead of blocking, so the main thread keeps running
        // while Firebase fetches.
        while (!task.IsCompleted)
        {
            yield return null;
        }
        // On a faulted or cancelled fetch the defaults stay, and loading still ends below.
        if (task.Status == TaskStatus.RanToCompletion)
        {
            foreach (KeyValuePair<string, ConfigValue> pair in FirebaseRemoteConfig.DefaultInstance.AllValues)
            {
                Key key;
                // Unknown parameter names are skipped. ContainsKey keeps out keys that have no
                // default, whose type would be unknown.
                if (Enum.TryParse(pair.Key, out key) && RemoteDict.ContainsKey(key))
                {
                    object defaultValue = RemoteDict[key];
                    // Example: Block_Total defaults to int 8, so a fetched "10" is stored as int
                    // 10 through LongValue. A float default such as BallSpeed goes through
                    // DoubleValue instead.
                    if (defaultValue is bool)
                        RemoteDict[key] = pair.Value.BooleanValue;
                    else if (defaultValue is int)
                        RemoteDict[key] = (int)pair.Value.LongValue;
                    else if (defaultValue is float)
                        RemoteDict[key] = (float)pair.Value.DoubleValue;
                    else
                        RemoteDict[key] = pair.Value.StringValue;
                }
            }
        }
        EndLoad();
    }

    /// <summary>
    /// Can also be called directly to finish loading without a fetch. The override is stored as an
    /// int, which GetBool accepts because it compares the text with "1".
    /// </summary>
    public void EndLoad()
    {
        // the developer menu's neon tiles switch (DevInfo) wins over the server
        if (PlayerPrefs.HasKey("IsNeonTiles"))
            RemoteDict[Key.Enable_NeonTiles] = PlayerPrefs.GetInt("IsNeonTiles");
        loaded = true;
    }

    public static int GetInt(Key key)
    {
        // Convert accepts any stored type: a string "12" gives 12 and a float 2.6 gives 3. The
        // invariant culture makes numbers parse the same on every device locale.
        return Convert.ToInt32(instance.RemoteDict[key], CultureInfo.InvariantCulture);
    }

    public static float GetFloat(Key key)
    {
        // An int default such as 20 gives 20f, and a string "0.3" parses with a dot whatever the
        // locale.
        return Convert.ToSingle(instance.RemoteDict[key], CultureInfo.InvariantCulture);
    }

    public static bool GetBool(Key key)
    {
        // Reads the value as text, so a bool (True becomes "true"), an int 1 or a string all work.
        // Anything else, such as 2 or "yes", is false.
        string value = instance.RemoteDict[key].ToString().ToLower();
        return value == "true" || value == "1";
    }

    public static string GetString(Key key)
    {
        return Convert.ToString(instance.RemoteDict[key], CultureInfo.InvariantCulture);
    }

    public static string[] GetStringArray(Key key)
    {
        return GetString(key).Split(',');
    }

    public static float[] GetFloatArray(Key key, char sep, float[] defaultValue)
    {
        // Example: "1:3" with sep ':' gives {1, 3}. If any part fails to parse, as in "1:x", the
        // whole defaultValue is returned instead of a partial array.
        string[] values = GetString(key).Split(sep);
        float[] result = new float[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            if (!float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]))
                return defaultValue;
        }
        return result;
    }
}
