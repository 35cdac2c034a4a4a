// Stand-in for Unity Analytics: prints each custom event.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            string data = eventData == null ? string.Empty : " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}";
            Debug.Log("Analytics.CustomEvent " + customEventName + data);
            // Always returns Ok; Unity's CustomEvent can also report failures, such as a disabled
            // or uninitialized service.
            return AnalyticsResult.Ok;
        }
    }
}
