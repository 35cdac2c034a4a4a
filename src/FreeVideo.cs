/*
 * Popup listing rewarded-video offers: a diamond video row, video-locked balls that are still
 * closed, and songs whose type is VIDEO. Each row is stacked by a running Y offset like the file
 * browser's rows. A row records its index in currentIndex when clicked, and CompletedVideoAds uses
 * that index to tell the same row its ad finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeVideo : PopupUI
{

	public Sprite ballSprite;
	public Sprite diamondSprite;
	public Sprite themeSprite;
	public Sprite musicSprite;
	public GameObject button;
	public GameObject buttonVideoDiamond;
	List<GameObject> buttonList;
	public static FreeVideo instance;
	float positionY = 0;

	public RectTransform container;

	/// <summary>
	/// Index of the row whose video was last requested; -1 means none.
	/// </summary>
	public int currentIndex =- 1 ;
	
	private void Awake()
	{
		instance = this;
	}
	// Use this for initialization
	void Start ()
	{
		Util.UpdateBannerContent(transform);
		buttonList = new List<GameObject>();
		BuildList();
		// The content height is set once after building, with 240 units of padding below the rows.
		container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 240);
		AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.FREE_GIFT);
	}

	public void BuildList()
	{
		positionY = 0;
		// The diamond video row appears here only when the remote flag for showing it at home is
		// off; it then takes the first row's space.
		if (!RemoteCfg.GetBool(RemoteCfg.Key.Enable_VideoDiamondAtHome))
		{
			buttonVideoDiamond.SetActive(true);
			positionY += SongList.itemHeight;
		}
		else
		{
			buttonVideoDiamond.SetActive(false);
		}
		foreach (var item in BallList.videoItems)
		{
			if (!CoreData.IsOpenBall(item))
			{
				AddButton(FREEVIDEO_TYPE.BALL, ballSprite, null, item);
			}
		}
		foreach (var item in RemoteFilesData.instance.songList.Values)
		{
			SONGTYPE songtype = CoreData.GetSongType(item.path, item.type);
			if (songtype == SONGTYPE.VIDEO)
			{
				AddButton(FREEVIDEO_TYPE.SONG, musicSprite, item.path, 0);
			}
		}
	}

	void AddButton(FREEVIDEO_TYPE type, Sprite bg, string idString, int idInt)
	{
		GameObject button = Instantiate(this.button);
		button.SetActive(true);
		// The current row count is passed as the row's index, so it matches the row's position in
		// buttonList.
		button.GetComponent<FreeVideoItem>().SetValues(type, bg, idString, idInt, buttonList.Count);
		button.transform.SetParent(this.button.transform.parent, false);

		StartCoroutine(DelayUpdate(button, Vector3.down * positionY));
		buttonList.Add(button);
		positionY += SongList.itemHeight;
	}
	IEnumerator DelayUpdate(GameObject item, Vector3 localPosition)
	{
		yield return null;
		item.transform.localPosition = item.transform.localPosition + localPosition;
	}

	public static void ShowPopUp()
	{
		// Opens only when no instance exists, so a second request while the popup is open does
		// nothing.
		if (instance == null)
		{
			SoundManager.instance.PlayGameButton();
			Util.ShowPopUp("FreeVideo");
		}
	}

	public void CompletedVideoAds()
	{
		// Ignores a completion when no row was chosen or the chosen row is gone.
		if (currentIndex >= 0 && buttonList.Count>currentIndex&& buttonList[currentIndex]!=null)
		{
			buttonList[currentIndex].GetComponent<FreeVideoItem>().Completed();
		}
	}

	public new void Close()
	{
		// Closing marks free gifts as closed and refreshes the ball list before the base close.
		Configuration.instance.showFreeGifts = Configuration.FreeGifts.CLOSE;
		BallList.instance.UpdateBalls();
		base.Close();
	}
}
