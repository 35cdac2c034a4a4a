// Stand-in for the Facebook SDK for Unity: signs in as the user in stubs/facebook.json and answers /me/friends from it.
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

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    // The account stubs/facebook.json describes: appId, user (id, name, token) and friends (id, name).
    static class FacebookData
    {
        internal static Dictionary<string, object> Load()
        {
            return (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stubs", "facebook.json")));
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

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Dictionary<string, object> user = FacebookData.User();
            AccessToken.CurrentAccessToken = new AccessToken(user["token"].ToString(), user["id"].ToString());
            if (callback != null)
                callback(new FacebookResult(new Dictionary<string, object> { { "access_token", user["token"] }, { "user_id", user["id"] } }));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            FacebookResult result;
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
