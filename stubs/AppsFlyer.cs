// Stand-in for the AppsFlyer Unity SDK: prints each call.
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        UnityEngine.Debug.Log("AppsFlyer.setAppsFlyerKey " + key);
    }

    public static void setAppID(string appID)
    {
        UnityEngine.Debug.Log("AppsFlyer.setAppID " + appID);
    }

    public static void init(string devKey)
    {
        UnityEngine.Debug.Log("AppsFlyer.init " + devKey);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        // Only logs the event; the AppsFlyer SDK sends it to its servers.
        UnityEngine.Debug.Log("AppsFlyer.trackRichEvent " + eventName + " {" + string.Join(", ", eventValues.Select(p => p.Key + ": " + p.Value)) + "}");
    }

    public static void updateServerUninstallToken(string token)
    {
        UnityEngine.Debug.Log("AppsFlyer.updateServerUninstallToken " + token);
    }
}
