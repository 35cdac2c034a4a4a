/*
 * Exit confirmation popup: records its analytics location and quits the application.
 */
using UnityEngine;

public class ExitPopUp : PopupUI
{
	public static ExitPopUp instance;
	private void Awake()
	{
		AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.EXIT_POPUP);
		instance = this;
	}

	public void QuitApplication()
	{
		Application.Quit();
	}
}
