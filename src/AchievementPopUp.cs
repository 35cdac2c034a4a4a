/*
 * Popup for a newly unlocked achievement: SetObj shows its refreshed diamond reward and localized
 * name, and Claim marks it RECEIVED, pays the diamonds and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopUp : PopupUI {
    public static AchievementPopUp instance;
    public Text diamondText;
    public Text achievementName;

    AchievementObj obj;

    private void Awake()
    {
        // Registers itself as the popup that AchievementObj.CheckTypes looks for before opening
        // another.
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.ACHIEVEMENT_POPUP, true);
    }

    public void SetObj(AchievementObj obj) {
        this.obj = obj;
        obj.UpdateDiamondFromRemote();
        diamondText.text = "+" + obj.diamond.ToString();
        achievementName.text = LocalizationManager.instance.GetLocalizedValue(obj.type.ToString());
        Physics.gravity = new Vector3(0, -9.8f, 0);
    }

    public void Claim() {
        SoundManager.instance.PlayCoins();
        obj.SetStatus(AchievementStatus.RECEIVED);
        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.ACHIEVEMENT);
        Close();
    }
}
