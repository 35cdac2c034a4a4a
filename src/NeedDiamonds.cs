/*
 * Tells the player how many more diamonds they need and offers a reward ad. SetNeedMore must run
 * first, since Video_Click passes on the reward type and extra transform stored there. Closing
 * also cancels the continue screen when it is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class NeedDiamonds : PopupUI {

    public static NeedDiamonds instance;

    public Text title;    

    private VIDEOREWARD rewardType;

    private Transform extra;

    int x;

    private void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.NEED_DIAMONDS);
    }

    public void SetNeedMore(int x, VIDEOREWARD rewardType, Transform extra)
    {
        this.x = x;
        title.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_DIAMONDS").Replace("{0}", x.ToString());        
        this.rewardType = rewardType;
        this.extra = extra;
    }    

    public void Video_Click()
    {
        SoundManager.instance.PlayGameButton();
        AnalyticHelper.NeedMore("popup_video_watch");
        AdsManager.instance.ShowRewardAds(rewardType, extra);
    }

    public void CompleteReward()
    {
        if (TopBar.instance != null)
        {
            // Passes the negative of the current balance to TopBar; without a top bar the stored
            // balance is set to zero directly.
            TopBar.instance.UpdateDiamond(-CoreData.instance.GetDiamonds(), Income_Type.NONE);
        }
        else
        {
            CoreData.instance.SetDiamonds(0);
        }    
        Close();
    }    

    public new void Close()
    {
        base.Close();
        // Runs right after the hide coroutine starts, so the continue screen is cancelled before
        // the slide-out ends.
        if (UIController.ui != null && UIController.ui.continueui.gameObject.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }        
    }
}
