// Stand-in for the Soomla ads-tracking SDK's manager component: it holds the app key.
public class SoomlaAdsTrackingManager : UnityEngine.MonoBehaviour
{
    public string appKey;
}
