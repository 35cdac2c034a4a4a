/*
 * Coordinates interstitial, rewarded and banner ads through one persistent AdNetwork (adn) that
 * Start sets to mainAdn. Interstitials are pre-cached and shown only once a timer or a game
 * counter allows it. Rewarded requests store rewardType and source, and
 * RewardedVideoAdRewardedEvent later reads them to decide which screen gets the reward, so only
 * one rewarded video can be pending at a time. The *Event methods log analytics, re-cache videos
 * and reset the interstitial timer through SetNextAdsTime. Banner calls and timed interstitial
 * requests do nothing when isNoAds is set, but rewarded videos stay available.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// This script helps to init, load, show ads.
/// </summary>
public class AdsManager : MonoBehaviour {

    /// <summary>
    /// Set by the first Awake; any later copy destroys itself, so exactly one manager survives
    /// scene loads.
    /// </summary>
    public static AdsManager instance;

    private VIDEOREWARD interstitialType = VIDEOREWARD.SKIPABLE_ENDGAME;
    
    /// <summary>
    /// Holds the reward from the latest successful ShowRewardAds call until the reward callback
    /// reads it; a second request before that callback overwrites it.
    /// </summary>
    private VIDEOREWARD rewardType;
    
    /// <summary>
    /// When non-null for UNLOCKSONG, the reward opens this song in SongList instead of going to the
    /// game-over screen.
    /// </summary>
    private Transform source;

    [HideInInspector]
    public AdNetwork adn;
    public AdNetwork mainAdn;
    public AdNetwork secondaryAdn;
    public List<string> secondaryCountries;

    public bool allowBanner = true;

    /// <summary>
    /// Time.time after which an interstitial request shows an ad. It starts at 0, so requests pass
    /// right after launch until SetNextAdsTime pushes it forward.
    /// </summary>
    private float nextAdsTime = 0;
    /// <summary>
    /// Counts interstitial requests since the last SetNextAdsTime; reaching Ad_MaxGamesBetweenFS
    /// forces an ad even before nextAdsTime.
    /// </summary>
    private int nextGameCount = 0;

    private bool isFirst = true;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start ()
    {
        adn = mainAdn;
        adn.init();
        // After one second, caches an interstitial and, because this is the first load, a rewarded
        // video if none is ready.
        StartCoroutine(PrepareVideo(1f, true));
    }

    public void ChangeAdn()
    {
        adn = mainAdn;
        adn.init();
        // Marks the banner as LOADING before the one-second delayed load, so GetBannerStatus does
        // not report a stale status in the meantime.
        adn.bannerStatus = AdNetwork.BANNER_STATUS.LOADING;
        StartCoroutine(PrepareShowBanner());
    }

    IEnumerator PrepareShowBanner()
    {
        yield return new WaitForSeconds(1f);
        adn.loadBanner();
    }

    public void ShowRewardAds(VIDEOREWARD type, Transform src = null, bool wait = true)
    {
        // Debug builds grant the reward at once without the network, still storing type and source
        // because the reward handler reads them.
        if(Configuration.instance.isDebug)
        {
            rewardType = type;
            source = src;
            RewardedVideoAdRewardedEvent();
            return;
        }
        bool rv_ready = adn.isAdVideoAvailable();
        if (rv_ready)
        {
            adn.showAdVideo();
            // Stored only when a video is actually shown, so the reward callback pays out the type
            // that matches this video.
            rewardType = type;
            source = src;
            AnalyticHelper.Rad(Click_Impression.impression, rewardType);
        }
        else
        {
            // Starts caching so a later attempt can succeed.
            adn.cacheAdVideo();
            if (wait)
            {
                SceneFader.instance.ShowOverlay();
                // Shows an overlay and retries once after three seconds.
                StartCoroutine(WatingRewardedVideo(type, src));
            }
            else
            {
                Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("REWARD_VIDEO_UNAVAILABLE"), 0);
            }
        }
    }

    IEnumerator WatingRewardedVideo(VIDEOREWARD type, Transform src)
    {
        yield return new WaitForSeconds(3f);
        SceneFader.instance.HideOverlay();
        // The retry passes wait as false, so a second miss shows the "unavailable" message instead
        // of waiting again in a loop.
        ShowRewardAds(type, src, false);
    }

    public void InterstitialAdReadyEvent()
    {
        AnalyticHelper.FireEvent(FIRE_EVENT.VideoNoneSkipable_Loaded);
    }

    public void RequestInterstitialVideo()
    {
        if(!Configuration.instance.isNoAds)
        {
            nextGameCount++;
            // Example: with Ad_MaxGamesBetweenFS at 3 and the delay not yet over, the third
            // request since the last reset shows an ad. If no ad is ready, the counter is not
            // reset, so the next request tries again.
            if (Time.time > nextAdsTime || nextGameCount >= RemoteCfg.GetInt(RemoteCfg.Key.Ad_MaxGamesBetweenFS))
            {
                ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
            }
        }
    }

    public void SetNextAdsTime(int opt)
    {
        // Every shown ad restarts the game counter. Example: opt 1 at Time.time 100 with
        // Ad_DelayBetweenFS 60 gives nextAdsTime 160.
        nextGameCount = 0;
        if (opt == 0)//first video
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBeforeFirstFS);
        else if (opt == 1)//between video
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBetweenFS);
        else //between reward-video
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBetweenRVAndFS);
    }

    IEnumerator PrepareVideo(float delay = 0f, bool isFirstLoad = false)
    {
        if (!Configuration.instance.isNoAds)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            adn.cacheInterstitialVideo();
        }
        // On the first load, a rewarded video is also cached, whether or not isNoAds is set.
        if(isFirstLoad && !adn.isAdVideoAvailable())
            adn.cacheAdVideo();
    }

    public void LoadBanner()
    {
        if(!Configuration.instance.isNoAds && allowBanner)
            adn.loadBanner();
    }

    public void ShowBanner()
    {
        // Skipped once loading has FAILED, so show and hide are never sent for a banner that does
        // not exist.
        if (!Configuration.instance.isNoAds && allowBanner && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
            adn.showBanner();
    }

    public void HideBanner()
    {
        if (!Configuration.instance.isNoAds && allowBanner && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
            adn.hideBanner();
    }

    public AdNetwork.BANNER_STATUS GetBannerStatus()
    {
        // When banners are disabled or isNoAds is set, the status reads as FAILED, so callers
        // treat a disabled banner like one that failed.
        if (!Configuration.instance.isNoAds && allowBanner)
            return adn.bannerStatus;
        else return AdNetwork.BANNER_STATUS.FAILED;
    }

    public void ShowInterstitialVideo(VIDEOREWARD type)
    {
        interstitialType = type;
        if (isFirst)
            isFirst = false;
        if (adn.isInterstitialVideoAvailable())
        {
            adn.showInterstitialVideo();
            AnalyticHelper.Fad(Click_Impression.impression);
        }
        else
        {
            // When nothing is cached, this request shows no ad and only starts caching for the
            // next one.
            StartCoroutine(PrepareVideo());
        }
    }

    public void InterstitialAdClickedEvent()
    {
        AnalyticHelper.Fad(Click_Impression.click);
    }

    public void RewardedVideoClickedEvent()
    {
        AnalyticHelper.Rad(Click_Impression.click, rewardType);
    }

    public void InterstitialAdLoadFailedEvent(string error)
    {
        AnalyticHelper.FireEvent(FIRE_EVENT.VideoNoneSkipable_LoadFailed);
    }

    public void ToggleGameActivities(bool isPause = true)
    {
        // Pausing stops the home screen music and resuming restarts it; both do nothing when no
        // HomeManager exists.
        if (isPause)
        {
            if(HomeManager.instance != null)
                HomeManager.instance.groundMusic.StopMusic(false);
		}
        else
        {
            if (HomeManager.instance != null)
                HomeManager.instance.groundMusic.ResumeMusic();
        }
    }
    public void InterstitialAdClosedEvent()
    {
        // Starts the interval between interstitials and caches the next one right away.
        SetNextAdsTime(1);
        StartCoroutine(PrepareVideo());
    }

    public void RewardedVideoAdRewardedEvent()
    {
        // A finished rewarded video also delays the next interstitial by Ad_DelayBetweenRVAndFS.
        SetNextAdsTime(2);
        switch (rewardType)
        {
            // Each case tries its receivers in order and only the first one present gets the
            // reward; for example, an open FreeVideo screen takes it ahead of BallList.
            case VIDEOREWARD.UNLOCKBALL:
                if(FreeVideo.instance != null)
                    FreeVideo.instance.CompletedVideoAds();
                else if(BallList.instance != null)
                    BallList.instance.UnlockBall();
                else if(UIController.ui != null)
                    UIController.ui.gameover.GetComponent<GameCompletedUI>().NextBall_VideoCompleted();
                break;
            case VIDEOREWARD.UNLOCKTHEME:
                if(FreeVideo.instance != null)
                    FreeVideo.instance.CompletedVideoAds();
                else if(ThemeList.instance != null)
                    ThemeList.instance.UnlockTheme();
                break;
            case VIDEOREWARD.UNLOCKSONG:
                if(FreeVideo.instance != null)
                    FreeVideo.instance.CompletedVideoAds();
                else if(source != null)
                {
                    // Expects SongList.instance to be present whenever a source transform was
                    // passed.
                    SongList.instance.OpenSong(source);
                }
                else if(UIController.ui != null)
                    UIController.ui.gameover.GetComponent<GameCompletedUI>().NextSong_VideoCompleted();
                break;
            case VIDEOREWARD.CONTINUE:
                // Expects a running game with GameController and UIController, and hides the
                // continue screen after resuming.
                GameController.controller.GameContinue(SONG_PLAY_COST.RewardVideo);
                UIController.ui.continueui.SetActive(false);
                break;
            case VIDEOREWARD.GETDIAMOND:
                TopBar.instance.UpdateDiamond(Configuration.instance.diamondsVideoBonus, Income_Type.VIDEO);
                if (VideoDiamondBtn.instance != null)
                    VideoDiamondBtn.instance.IncreaseDiamondsVideoBonus();
                break;
            case VIDEOREWARD.UPLOADSONG:
                if (SongList.instance != null)
                    SongList.instance.PrepareShowFileSelector();
                break;
            case VIDEOREWARD.LUCKY_SPIN:
                if (LuckySpin.instance != null)
                    LuckySpin.instance.Spin();
                break;
            case VIDEOREWARD.X2DIAMOND:
                if(X2Diamond.instance != null)
                    X2Diamond.instance.X2DiamondFinish();
                else if(UIController.ui != null)
                    UIController.ui.gameover.GetComponent<GameCompletedUI>().X2DiamondFinish();
                break;
        }
        // NeedDiamonds is told after any reward type, in addition to the case-specific receiver.
        if(NeedDiamonds.instance != null)
            NeedDiamonds.instance.CompleteReward();
    }

    public void RewardedVideoAdSkipped()
    {
        Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("REWARD_VIDEO_SKIP"), 0);
        adn.cacheAdVideo();
        // Cancels an open continue screen so the player is not left waiting for a reward that will
        // not come.
        if (UIController.ui != null && UIController.ui.continueui.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
    }
    
    public void RewardedVideoAdClosedEvent()
    {
        // Re-caches as soon as a rewarded video closes, so the next request is more likely to find
        // one ready.
        adn.cacheAdVideo();
    }

    public void RewardedVideoAdShowFailedEvent(string error)
    {
        Util.ShowMessage("VideoError: " + error, 0);
    }

    public void RewardedVideoAdEndedEvent()
    {
        AnalyticHelper.Rad(Click_Impression.finish, rewardType);
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
		}
    }
}
