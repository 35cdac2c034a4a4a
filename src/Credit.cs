/*
 * Credits popup showing the app version. A tap above the bottom 5% of the screen closes it. Taps
 * inside that strip count toward opening the DevInfo popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class Credit : PopupUI
{
	public static Credit instance = null;
	public Text versionText;

    /// <summary>
    /// Static, so taps keep counting across openings of the popup for the rest of the session.
    /// </summary>
    static int versionClick = 0;
	
	void Start()
	{
		instance = this;
		versionText .text = "V" + Application.version;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.CREDIT);

    }
	
	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
            if (Input.mousePosition.y > Screen.height * ( 0.05f ))
            {
                Close();
            }
            else
            {
                VersionClick();
            }
		}
	}

	public void VersionClick()
	{
        // The count must pass 20, so the 22nd tap in the strip opens DevInfo, unless the user is
        // already an admin. The admin flag is saved, and DevInfo opens only if no instance exists.
        if (versionClick > 20 || Configuration.isAdmin())
        {
            if (DevInfo.instance == null)
            {
                AnalyticHelper.FireString("IsAdmin");
                PlayerPrefs.SetInt("IsAdmin", 1);
                Close();
                GameObject p = Util.ShowPopUp("DevInfo");
                DevInfo.instance = p.GetComponent<DevInfo>();
            }
        }
        else
        {
            versionClick++;
        }
	}
}
