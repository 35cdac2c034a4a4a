// Stand-in for the Firebase Analytics SDK: prints each event.
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name;
        internal readonly string value;

        public Parameter(string parameterName, string parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            // Only prints the event; Firebase's SDK sends events to Analytics.
            UnityEngine.Debug.Log("FirebaseAnalytics.LogEvent " + name + " {" + string.Join(", ", parameters.Select(p => p.name + ": " + p.value)) + "}");
        }
    }
}
