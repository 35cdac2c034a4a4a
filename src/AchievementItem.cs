/*
 * Drives one row of the achievements list: SetValues fills the title, reward, icon and progress
 * from an AchievementObj, and Claim acts on the row according to its type. Ordinary achievements
 * pay their diamonds once their status is UNLOCK. The share and first-login rows are repeatable
 * actions, and Update shows each frame through the status icon whether they are available. A
 * Facebook share pays in its SDK callback, while a Twitter share opens the browser and pays when
 * the app resumes in OnApplicationPause. Both store the payout time, which starts a 24-hour
 * cooldown that Update and the static availability checks read back.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;

public class AchievementItem : MonoBehaviour {
    public Text titleText;
    public Text diamondText;
    public Text diamondClaimText;
    public Text subText;
    public Image icon;
    public Image statusIcon;
    public Image progressIcon;
    public Text progressText;
    public AchievementObj obj;

    /// <summary>
    /// Set once a Twitter intent has been opened, so the next resume from pause is treated as the
    /// user returning from sharing.
    /// </summary>
    bool waitReturn = false;

    /// <summary>
    /// Pattern for the cooldown countdown; each part is padded to two digits, e.g. 5, 3, 9 shows as
    /// 05 : 03 : 09.
    /// </summary>
    string TIMEFORMAT = "{0:00} : {1:00} : {2:00}";

    public GameObject claimBtn;

    /// <summary>
    /// Refreshes the reward for a row that already has an object assigned in the inspector; rows
    /// whose type is NONE keep their text.
    /// </summary>
    void Awake() {
        if (obj.type != AchievementType.NONE) {
            obj.UpdateDiamondFromRemote();
            diamondClaimText.text = obj.diamond.ToString();
        }
    }

    public void SetValues(AchievementObj obj) {
        obj.UpdateDiamondFromRemote();
        this.obj = obj;
        titleText.text = LocalizationManager.instance.GetLocalizedValue(obj.type.ToString());
        // New challenges pay no diamonds, so the reward box is hidden and a fixed subtitle is
        // shown instead.
        if (obj.isNewChallenge())
        {
            subText.text = LocalizationManager.instance.GetLocalizedValue("NEW_CHALLENGE");
            subText.gameObject.SetActive(true);
            diamondText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            diamondText.text = obj.diamond.ToString();
            diamondClaimText.text = "+" + diamondText.text;
            // The subtitle stays visible only for the share rows, where Update writes either the
            // countdown or the daily-quest text into it.
            subText.gameObject.SetActive(obj.type == AchievementType.FB_SHARE || obj.type == AchievementType.TWITTER_SHARE);
            diamondText.transform.parent.gameObject.SetActive(true);
        }
        icon.sprite = obj.icon;
        claimBtn.SetActive(false);
        if (obj.status == AchievementStatus.LOCK || obj.status == AchievementStatus.UNLOCK) {
			// Example: current 30 and value 50 show "30/50" with fill 0.6; the float cast keeps
			// the division from truncating to 0.
			if(obj.value > 0)
			{
				progressText.text = obj.current + "/" + obj.value;
				progressIcon.fillAmount = (float)obj.current / obj.value;
                statusIcon.gameObject.SetActive(true);
                // UpdateStatus clamps current to value when the goal is reached, so equality means
                // the row is complete.
                if (obj.current == obj.value)
                {
                    if (!obj.isNewChallenge())
                    {
                        claimBtn.SetActive(true);
                        statusIcon.gameObject.SetActive(false);
                    }
                }
                else
                {
                    progressIcon.gameObject.SetActive(true);
                }
                // Returning here keeps the status icon visible; every other case (INIT or RECEIVED
                // status, or no positive target) falls through and hides it.
                return;
			}
        }
		statusIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// For the share and login rows, the active status icon is the availability flag kept by
    /// Update, so a tap does nothing while the cooldown runs or a user is already signed in.
    /// </summary>
    public void Claim() {
        SoundManager.instance.PlayGameButton();
        switch (obj.type) {
            case AchievementType.LOGIN_1ST:
                if (statusIcon.gameObject.activeSelf && CoreUser.instance.user == null) {
                    CoreUser.instance.FacebookLogin();
                }
                break;
            case AchievementType.FB_SHARE:
                if (statusIcon.gameObject.activeSelf) {
                    FacebookShare();
                }
                break;
            case AchievementType.TWITTER_SHARE:
                if (statusIcon.gameObject.activeSelf) {
                    TwitterShare();
                }
                break;
            // Only UNLOCK rows can be claimed; new challenges are marked RECEIVED without paying
            // diamonds.
            default:
                if (obj.status == AchievementStatus.UNLOCK) {
                    if (!obj.isNewChallenge())
                    {
                        SoundManager.instance.PlayCoins();
                        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.ACHIEVEMENT);
                    }
                    obj.SetStatus(AchievementStatus.RECEIVED);
                    statusIcon.gameObject.SetActive(false);
                    claimBtn.gameObject.SetActive(false);
                }
                break;
        }
    }

    private void Update() {
        if (obj.type == AchievementType.TWITTER_SHARE || obj.type == AchievementType.FB_SHARE) {
            var time = DateTime.Parse(Configuration.GetGiftTime(obj.type.ToString()));
            // Remaining seconds of a 24-hour window counted from the stored gift time. Example:
            // 3700 seconds elapsed leave 82700, i.e. h 22, m 58, s 20, shown as 22 : 58 : 20.
            var span = (int)(DateTime.Now - time).TotalSeconds;
            var left = 24 * 60 * 60 - span;
            var h = left / 3600;
            var m = (left - h * 3600) / 60;
            var s = left % 60;

            if (left > 0) {
                subText.text = string.Format(TIMEFORMAT, h, m, s);
                statusIcon.gameObject.SetActive(false);
            }
            else
            {
                statusIcon.gameObject.SetActive(true);
                subText.text = LocalizationManager.instance.GetLocalizedValue("DAILY_QUEST");
            }
        }
        else if(obj.type == AchievementType.LOGIN_1ST)
        {
            // The login row is actionable only while no user is signed in.
            if(CoreUser.instance.user != null)
            {
                statusIcon.gameObject.SetActive(false);
            }
            else
            {
                statusIcon.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// True once 24 hours have passed since the stored Facebook gift time, using the same
    /// arithmetic as Update.
    /// </summary>
    public static bool IsFacebookShareAvailable()
    {
        var time = DateTime.Parse(Configuration.GetGiftTime(AchievementType.FB_SHARE.ToString()));
        var span = (int)(DateTime.Now - time).TotalSeconds;
        return ((24 * 60 * 60 - span) <= 0);
    }

    public static bool IsTwitterAvailable()
    {
        var time = DateTime.Parse(Configuration.GetGiftTime(AchievementType.TWITTER_SHARE.ToString()));
        var span = (int)(DateTime.Now - time).TotalSeconds;
        return ((24 * 60 * 60 - span) <= 0);
    }

    /// <summary>
    /// Opens the tweet composer with the URL-escaped message; the reward is granted on resume, not
    /// here.
    /// </summary>
    public void TwitterShare() {
        AnalyticHelper.FireEvent(FIRE_EVENT.Twitter_Share, null);
        var message = "What an awesome trending music game! \nVery funny, exicting, and challenge!\nCheck it Out! 👉" + Application.productName + "👈 \n#" + Application.productName.Replace(" ", string.Empty) +" #Playing #Free #Music #Game #Awesome #Fun #Trending #Trend #Evvezo";
        var url = "https://share.example/app";
        var urlString = "https://twitter.com/intent/tweet?url=" + url
            + "&text=" + WWW.EscapeURL(message);
        Application.OpenURL(urlString);
        waitReturn = true;
    }

    public void FacebookShare() {
        AnalyticHelper.FireEvent(FIRE_EVENT.Facebook_Share, null);
        FB.ShareLink(
            new Uri(Util.GetAppUrl()),
            callback: FacebookShareBonus);
    }

    /// <summary>
    /// Pays only when the share finished without an error and was not cancelled.
    /// </summary>
    protected void FacebookShareBonus(IShareResult result) {
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
            CompletedShare();
        }
    }

    /// <summary>
    /// On resume (pauseStatus false) after a Twitter intent, with the row still available, the
    /// share counts as done; other types ignore the resume.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (!pauseStatus && waitReturn && statusIcon.gameObject.activeSelf) {
            switch (obj.type) {
                case AchievementType.LOGIN_1ST:
                    break;
                case AchievementType.TWITTER_SHARE:
                    CompletedShare();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Pays the row's diamonds, hides the status icon and records now as the gift time, which
    /// restarts this type's 24-hour countdown.
    /// </summary>
    void CompletedShare() {
        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.NONE);
        statusIcon.gameObject.SetActive(false);
        Configuration.SetGiftTime(obj.type.ToString(), DateTime.Now.ToString());
    }
}
