using UnityEngine;
/// <summary>
/// One ad network as AdsManager drives it: rewarded videos, interstitials and a banner. The
/// network reports its results later through AdsManager's event methods, never from inside a
/// show call.
/// </summary>
public abstract class AdNetwork : MonoBehaviour
{
    public enum BANNER_STATUS
    {
        NONE,
        LOADING,
        LOADED,
        SHOWING,
        HIDDEN,
        FAILED
    }

    [HideInInspector]
    public BANNER_STATUS bannerStatus;

    public abstract void init();

    public abstract void cacheAdVideo();

    public abstract bool isAdVideoAvailable();

    public abstract void showAdVideo();

    public abstract void cacheInterstitialVideo();

    public abstract bool isInterstitialVideoAvailable();

    public abstract void showInterstitialVideo();

    public abstract void loadBanner();

    public abstract void showBanner();

    public abstract void hideBanner();
}
