/*
 * Popup that registers its instance and analytics location on Awake; its purchase button only
 * plays the click sound.
 */
using UnityEngine;

public class AdsPurchase : PopupUI {
    public static AdsPurchase instance;

    private void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.ADS_PURCHASE, true);
    }

    public void PurchaseButton() {
        SoundManager.instance.PlayGameButton();
    }
}
