// Stand-in for the Facebook SDK's settings asset: the app id comes from stubs/facebook.json.
using Facebook.Unity;

namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
        public static string AppId
        {
            get { return FacebookData.Load()["appId"].ToString(); }
        }
    }
}
