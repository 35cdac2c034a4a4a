/*
 * Adapts the IronSource SDK to the AdNetwork contract: the override methods pass load,
 * availability and show requests to IronSource.Agent, and the SDK's static events are wired to
 * handlers that report back to AdsManager.instance. A rewarded video's outcome depends on the
 * order of events. The opened handler clears the shared static rewarded flag, the rewarded handler
 * sets it, and the closed handler reads it to report either a reward or a skip. Banner events
 * update the status kept on AdsManager.instance.adn, and a loaded banner triggers
 * AdsManager.instance.ShowBanner.
 */
using UnityEngine;
/// <summary>
/// The IronSource ad network. The SDK's events go to AdsManager.instance; a rewarded video that
/// closes without its reward counts as skipped.
/// </summary>
public class AdIronSource : AdNetwork
{
    public string androidAppKey;

    // The SDK's events are static, so the handlers are added once for the whole app.
    private static bool registered;
    /// <summary>
    /// Shared by the opened, rewarded and closed handlers of one video; it stays true after a
    /// rewarded video until the next video opens.
    /// </summary>
    private static bool rewarded;

    public override void init()
    {
        if (!registered)
        {
            registered = true;
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += () => AdsManager.instance.RewardedVideoAdEndedEvent();
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += (error) => AdsManager.instance.RewardedVideoAdShowFailedEvent(error.getDescription());
            IronSourceEvents.onRewardedVideoAdClickedEvent += (placement) => AdsManager.instance.RewardedVideoClickedEvent();

            IronSourceEvents.onInterstitialAdReadyEvent += () => AdsManager.instance.InterstitialAdReadyEvent();
            IronSourceEvents.onInterstitialAdLoadFailedEvent += (error) => AdsManager.instance.InterstitialAdLoadFailedEvent(error.getDescription());
            IronSourceEvents.onInterstitialAdOpenedEvent += () => AdsManager.instance.ToggleGameActivities(true);
            IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
            IronSourceEvents.onInterstitialAdClickedEvent += () => AdsManager.instance.InterstitialAdClickedEvent();

            IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
            IronSourceEvents.onBannerAdLoadFailedEvent += (error) => AdsManager.instance.adn.bannerStatus = BANNER_STATUS.FAILED;
            IronSourceEvents.onBannerAdClickedEvent += () => AnalyticHelper.Bad(Click_Impression.click);
        }
        // Runs on every init call, even when the handlers were registered earlier.
        IronSource.Agent.init(androidAppKey);
    }

    static void RewardedVideoAdOpenedEvent()
    {
        // Reset here so that a reward from an earlier video cannot make this one count as watched.
        rewarded = false;
        AdsManager.instance.ToggleGameActivities(true);
    }

    static void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        rewarded = true;
        AdsManager.instance.RewardedVideoAdRewardedEvent();
    }

    static void RewardedVideoAdClosedEvent()
    {
        AdsManager.instance.ToggleGameActivities(false);
        // Example: opened, rewarded, closed reports RewardedVideoAdClosedEvent; opened then closed
        // with no reward reports RewardedVideoAdSkipped.
        if (rewarded)
            AdsManager.instance.RewardedVideoAdClosedEvent();
        else
            AdsManager.instance.RewardedVideoAdSkipped();
    }

    static void InterstitialAdClosedEvent()
    {
        AdsManager.instance.ToggleGameActivities(false);
        AdsManager.instance.InterstitialAdClosedEvent();
    }

    static void BannerAdLoadedEvent()
    {
        AdsManager.instance.adn.bannerStatus = BANNER_STATUS.LOADED;
        AdsManager.instance.ShowBanner();
    }

    public override void cacheAdVideo()
    {
        IronSource.Agent.loadRewardedVideo();
    }

    public override bool isAdVideoAvailable()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }

    public override void showAdVideo()
    {
        IronSource.Agent.showRewardedVideo();
    }

    public override void cacheInterstitialVideo()
    {
        IronSource.Agent.loadInterstitial();
    }

    public override bool isInterstitialVideoAvailable()
    {
        return IronSource.Agent.isInterstitialReady();
    }

    public override void showInterstitialVideo()
    {
        IronSource.Agent.showInterstitial();
    }

    public override void loadBanner()
    {
        // Stays LOADING until the SDK's loaded or failed event moves it on; the loaded handler
        // then asks AdsManager to show the banner.
        bannerStatus = BANNER_STATUS.LOADING;
        IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
    }

    public override void showBanner()
    {
        IronSource.Agent.displayBanner();
        // Set after displayBanner, and an impression is logged on each call, including a repeat
        // call while the banner is already showing.
        bannerStatus = BANNER_STATUS.SHOWING;
        AnalyticHelper.Bad(Click_Impression.impression);
    }

    public override void hideBanner()
    {
        IronSource.Agent.hideBanner();
        bannerStatus = BANNER_STATUS.HIDDEN;
    }
}
