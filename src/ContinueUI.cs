/*
 * Runs the revive offer after the player dies: the player can continue by rewarded video or by
 * paying diamonds, or can cancel into the game-over screen. OnEnable stores the controller's
 * replayCount so that OnDisable counts a revive only if that count rose while the offer was open.
 * When diamonds are short, waitPay marks a pending purchase, and EndWaitPay later either pays or
 * falls back to Cancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueUI : MonoBehaviour
{
    public Text scoreText;
    public Text priceText;
    public int price = 30;
    int replayCount;
    bool waitPay;

    void OnEnable()
    {
        replayCount = GameController.controller.replayCount;
        scoreText.text = GameController.controller.score.ToString();
        priceText.text = price.ToString();
        TopBar.instance.ToggleScore(false);
        UIController.ui.gameui.SetActive(false);
    }

    void OnDisable()
    {
        // Counts at most one revive per closing, however many continues happened meanwhile.
        if (GameController.controller.replayCount > replayCount)
        {
            PlayerPrefs.SetInt("revive", PlayerPrefs.GetInt("revive", 0) + 1);
        }
    }

    public void Video_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.CONTINUE);
    }

    public void Diamond_Click()
    {
        SoundManager.instance.PlayGameButton();
        if (CoreData.instance.GetDiamonds() >= price)
        {
            Pay();
        }
        else
        {
            // Remembered so that EndWaitPay pays automatically if the balance now covers the
            // price.
            waitPay = true;
            Util.ShowNeedMore(price, VIDEOREWARD.CONTINUE);
        }
    }

    void Pay()
    {
        TopBar.instance.UpdateDiamond(-price, Income_Type.NONE);
        GameController.controller.GameContinue(SONG_PLAY_COST.Diamond);
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        waitPay = false;
        gameObject.SetActive(false);
        UIController.ui.gameover.SetActive(true);
        // An interstitial is requested only once PlayCount exceeds 1 and the controller allows it.
        if (Configuration.isAdAvailable() && GameController.controller.allowFS)
        {
            Configuration.SetTutorialAdOn();
            AdsManager.instance.RequestInterstitialVideo();
        }
    }

    public void EndWaitPay()
    {
        if (waitPay && CoreData.instance.GetDiamonds() >= price)
        {
            waitPay = false;
            Pay();
        }
        else
        {
            Cancel();
        }
    }
}
