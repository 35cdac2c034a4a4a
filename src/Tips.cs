/*
 * Tip popup with two layouts: SetStyle(1) shows the first title with a close button, and any other
 * value shows the second title with no close button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tips : PopupUI
{
    public GameObject title1;

    public GameObject title2;

    public GameObject closeBtn;

    public static Tips instance;

    private void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.TIPS);
    }

    public void SetStyle(int style)
    {
        if (style == 1)
        {
            title1.SetActive(true);
            title2.SetActive(false);
            closeBtn.SetActive(true);
        }
        else
        {
            title1.SetActive(false);
            title2.SetActive(true);
            closeBtn.SetActive(false);
        }
    }
}
