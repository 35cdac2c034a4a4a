// Stand-in for the IronSource ad SDK: plain ads on the engine's frames (a video loads in 2 s and plays 3 s, a tap closes it early; a banner loads in 1 s), raising IronSourceEvents in a network's order.
using System;
using System.Collections;
using UnityEngine;

public class IronSource
{
    public static readonly IronSource Agent = new IronSource();

    // Only a test sets this to false: every load then fails.
    public bool fill = true;

    IronSourceEvents events;

    /// <summary>
    /// The app key is ignored.
    /// </summary>
    public void init(string appKey)
    {
        if (events == null)
            events = new GameObject("IronSourceEvents").AddComponent<IronSourceEvents>();
        // The SDK loads the first rewarded video by itself.
        loadRewardedVideo();
    }

    public void loadRewardedVideo()
    {
        if (!events.rewardedLoading && !events.rewardedReady)
            events.StartCoroutine(events.LoadRewardedVideo());
    }

    public bool isRewardedVideoAvailable()
    {
        return events.rewardedReady;
    }

    public void showRewardedVideo()
    {
        events.StartCoroutine(events.ShowRewardedVideo());
    }

    public void loadInterstitial()
    {
        if (!events.interstitialLoading && !events.interstitialReady)
            events.StartCoroutine(events.LoadInterstitial());
    }

    public bool isInterstitialReady()
    {
        return events.interstitialReady;
    }

    public void showInterstitial()
    {
        // When nothing is ready this does nothing, while the SDK raises an interstitial
        // show-failed event.
        if (events.interstitialReady)
            events.StartCoroutine(events.ShowInterstitial());
    }

    /// <summary>
    /// Size and position are ignored, and each call starts another load.
    /// </summary>
    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        events.StartCoroutine(events.LoadBanner());
    }

    public void displayBanner()
    {
        // The banner shows only after displayBanner, whereas the SDK shows it as soon as it loads.
        if (events.bannerLoaded && !events.bannerShown)
        {
            events.bannerShown = true;
            Debug.Log("IronSource: banner shown");
        }
    }

    public void hideBanner()
    {
        events.bannerShown = false;
    }
}

// The SDK's persistent object: it raises the events and runs the loads and shows.
public class IronSourceEvents : MonoBehaviour
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onBannerAdClickedEvent;

    internal bool rewardedLoading, rewardedReady, interstitialLoading, interstitialReady, bannerLoaded, bannerShown;
    bool closedEarly;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    internal IEnumerator LoadRewardedVideo()
    {
        rewardedLoading = true;
        yield return new WaitForSeconds(2f);
        rewardedLoading = false;
        // No availability-changed event is raised here, as the SDK raises after a load.
        rewardedReady = IronSource.Agent.fill;
    }

    internal IEnumerator ShowRewardedVideo()
    {
        bool ready = rewardedReady;
        rewardedReady = false;
        if (ready)
            Debug.Log("IronSource: rewarded video playing (tap to skip)");
        yield return null;
        if (!ready)
        {
            onRewardedVideoAdShowFailedEvent?.Invoke(new IronSourceError("No ads to show"));
            yield break;
        }
        onRewardedVideoAdOpenedEvent?.Invoke();
        yield return Play(3f);
        if (!closedEarly)
        {
            onRewardedVideoAdEndedEvent?.Invoke();
            onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement());
        }
        // No next video is loaded after closing; the SDK loads one by itself.
        onRewardedVideoAdClosedEvent?.Invoke();
    }

    internal IEnumerator LoadInterstitial()
    {
        interstitialLoading = true;
        yield return new WaitForSeconds(2f);
        interstitialLoading = false;
        interstitialReady = IronSource.Agent.fill;
        if (interstitialReady)
            onInterstitialAdReadyEvent?.Invoke();
        else
            onInterstitialAdLoadFailedEvent?.Invoke(new IronSourceError("No fill"));
    }

    internal IEnumerator ShowInterstitial()
    {
        interstitialReady = false;
        Debug.Log("IronSource: interstitial playing (tap to close)");
        yield return null;
        onInterstitialAdOpenedEvent?.Invoke();
        yield return Play(3f);
        onInterstitialAdClosedEvent?.Invoke();
    }

    internal IEnumerator LoadBanner()
    {
        yield return new WaitForSeconds(1f);
        bannerLoaded = IronSource.Agent.fill;
        if (bannerLoaded)
            onBannerAdLoadedEvent?.Invoke();
        else
            onBannerAdLoadFailedEvent?.Invoke(new IronSourceError("No fill"));
    }

    // Plays for the given seconds of game time; a tap closes the ad early.
    IEnumerator Play(float seconds)
    {
        float end = Time.time + seconds;
        closedEarly = false;
        while (Time.time < end)
        {
            yield return null;
            if (Input.GetMouseButtonDown(0))
            {
                closedEarly = true;
                yield break;
            }
        }
    }
}

public class IronSourcePlacement
{
}

public class IronSourceError
{
    readonly string description;

    public IronSourceError(string description)
    {
        this.description = description;
    }

    public string getDescription()
    {
        return description;
    }
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize();
}

public enum IronSourceBannerPosition
{
    BOTTOM
}
