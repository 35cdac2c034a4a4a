using UnityEngine;

public class VideoDiamondBtn : MonoBehaviour
{
    public static VideoDiamondBtn instance;

    const int BONUS_STEP = 5;

    void Awake()
    {
        instance = this;
    }

    public void Video_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);
    }

    // each video watched makes the next one worth more diamonds
    public void IncreaseDiamondsVideoBonus()
    {
        Configuration.instance.diamondsVideoBonus += BONUS_STEP;
    }
}
