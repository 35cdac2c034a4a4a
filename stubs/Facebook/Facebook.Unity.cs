// Stand-in for the Facebook SDK for Unity: signs in as the user in stubs/facebook.json (setting GAME_FACEBOOK_USER) and answers /me/friends from it.
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<in T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IShareResult : IResult
    {
        bool Cancelled { get; }
    }

    class FacebookResult : ILoginResult, IGraphResult, IShareResult
    {
        internal FacebookResult(Dictionary<string, object> result, string error = null)
        {
            ResultDictionary = result;
            Error = error;
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public bool Cancelled { get; private set; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        internal static string SavedPath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-access-token"); } }

        // Kept in the data folder across starts, as the SDK keeps it on the device.
        public static AccessToken CurrentAccessToken
        {
            get
            {
                if (!File.Exists(SavedPath))
                    return null;
                string[] saved = File.ReadAllLines(SavedPath);
                return new AccessToken(saved[0], saved[1]);
            }
        }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    // The account stubs/facebook.json describes: appId, user (id, name, token) and friends (id, name).
    static class FacebookData
    {
        internal static Dictionary<string, object> Load()
        {
            string path = Environment.GetEnvironmentVariable("GAME_FACEBOOK_USER");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "stubs", "facebook.json");
            return (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(path));
        }

        internal static Dictionary<string, object> User()
        {
            return (Dictionary<string, object>)Load()["user"];
        }
    }

    public static class FB
    {
        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// Permissions are ignored and no login dialog opens, unlike the Facebook SDK: the file's
        /// user signs in at once, and its token and id are written to the saved-token file.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Dictionary<string, object> user = FacebookData.User();
            File.WriteAllLines(AccessToken.SavedPath, new[] { user["token"].ToString(), user["id"].ToString() });
            if (callback != null)
                callback(new FacebookResult(new Dictionary<string, object> { { "access_token", user["token"] }, { "user_id", user["id"] } }));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            FacebookResult result;
            // Only GET me/friends is answered, from the file's friends list; any other query gets
            // an error result, where the SDK sends a Graph API request.
            if (IsLoggedIn && method == HttpMethod.GET && query.Trim('/') == "me/friends")
            {
                result = new FacebookResult(new Dictionary<string, object> { { "data", FacebookData.Load()["friends"] } });
            }
            else
            {
                string error = "Unsupported request: " + method + " " + query;
                result = new FacebookResult(new Dictionary<string, object> { { "error", error } }, error);
            }
            if (callback != null)
                callback(result);
        }

        /// <summary>
        /// No share dialog opens and nothing is posted; the callback always gets a result with no
        /// error and Cancelled false.
        /// </summary>
        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            if (callback != null)
                callback(new FacebookResult(new Dictionary<string, object> { { "posted", true } }));
        }
    }

    public static class Utilities
    {
        public static string ToJson(Dictionary<string, object> dictionary)
        {
            return Json.Serialize(dictionary);
        }
    }
}
