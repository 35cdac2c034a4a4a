/*
 * One offer row that unlocks a ball, theme or song by rewarded video, or grants an hourly diamond
 * gift. Rows whose "Play" child is active are treated as unlocked and start play when clicked;
 * otherwise a click requests a reward video. Completed is called once the video has been watched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeVideoItem : MonoBehaviour
{
	public Text title;
	public Text text;
	public Image bg;
	public Image ballPreview;
	public FREEVIDEO_TYPE type = FREEVIDEO_TYPE.HOURLY;

	string idString;
	int idInt;
	int index;
	public Color giftColorInactive;
	Color giftColor;
	Image giftImg;
	string freeText = string.Empty;
	/// <summary>
	/// Formats minutes and seconds as two-digit numbers, e.g. "13 : 20".
	/// </summary>
	string TIMEFORMAT = "{0:00} : {1:00}";
	
	private void Awake()
	{
		if (type == FREEVIDEO_TYPE.HOURLY)
		{
			// The hourly row reuses the diamond-count text with "10" replaced by "5", matching the
			// 5 diamonds it grants.
			title.text = LocalizationManager.instance.GetLocalizedValue("X_DIAMONDS").Replace("10", "5");
			giftImg = transform.Find("Image").GetComponent<Image>();
			giftColor = giftImg.color;
		}
		freeText = LocalizationManager.instance.GetLocalizedValue("FREE");
	}

	private void Update()
	{
		if (type == FREEVIDEO_TYPE.HOURLY)
		{
			
			// The gift has a 1800-second cooldown from the saved claim time. With 1000 seconds
			// elapsed, 800 remain and the row shows "13 : 20" in the inactive colour. Once the
			// time is up it shows the free text in the original colour.
			DateTime hourlyGiftDate = DateTime.Parse(Configuration.GetGiftTime("hourlygift_time"));
			double timeFromToday = (DateTime.Now - hourlyGiftDate).TotalSeconds;
			double timeInterval = 1800 - timeFromToday;
			if (timeInterval > 0)
			{
				text.text = string.Format(TIMEFORMAT, (int)(timeInterval / 60), (int)(timeInterval % 60));
				giftImg.color = giftColorInactive;
			}
			else
			{
				text.text = freeText;
				giftImg.color = giftColor;
			}
		}
	}

	public void SetValues(FREEVIDEO_TYPE type, Sprite bg, string idString, int idInt, int index)
	{
		this.type = type;
		this.bg.sprite = bg;
		this.idString = idString;
		this.idInt = idInt;
		this.index = index;

		text.text = LocalizationManager.instance.GetLocalizedValue("WATCH_A_VIDEO");
		if (this.type == FREEVIDEO_TYPE.BALL)
		{
			title.text = "Ball " + idInt;
			ballPreview.gameObject.SetActive(true);
			// The preview uses the image on the first child of the matching entry in the home
			// screen's ball container, so idInt must be a valid child index there.
			GameObject unlockObj = HomeManager.instance.ballList.ballContainer.transform.GetChild(idInt).transform.GetChild(0).gameObject;

			ballPreview.sprite = unlockObj.GetComponent<Image>().sprite;
		}
		else if (this.type == FREEVIDEO_TYPE.THEME)
		{
			title.text = LocalizationManager.instance.GetLocalizedValue("THEME2_NAME") + " " + LocalizationManager.instance.GetLocalizedValue("THEME");
		}
		else
		{
			title.text = RemoteFilesData.instance.songList[idString].name;
		}
	}

	public void Button_Click()
	{
		if (FreeVideo.instance != null)
		{
			// Remembers this row so the popup can route the ad completion back to it.
			FreeVideo.instance.currentIndex = index;
		}
		SoundManager.instance.PlayGameButton();
		// An active "Play" child marks the offer as already unlocked.
		bool isOpened = transform.Find("Play").gameObject.activeSelf;
		// The analytics event depends on whether the gifts view is showing.
		if (Configuration.instance.showFreeGifts == Configuration.FreeGifts.SHOW)
		{
			AnalyticHelper.FireEvent(FIRE_EVENT.Home_BallPack_Click, new Dictionary<string, object>()
			{
				{"Type", type.ToString() }
			});
		}
		else
		{
			AnalyticHelper.FireEvent(FIRE_EVENT.Video_Gift_Click, new Dictionary<string, object>()
			{
				{"Type", type.ToString() }
			});
		}

		
		if (type == FREEVIDEO_TYPE.BALL)
		{
			if (!isOpened)
			{
				AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL, null);
			}
			else
			{
				CoreData.SetSelectedBall(idInt);
				Util.GoToGamePlay(null);
			}
		}
		else if (type == FREEVIDEO_TYPE.THEME)
		{
			if (!isOpened)
			{
				AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKTHEME, null);
			}
			else
			{
				CoreData.instance.SetSelectedTheme(idInt);
				Util.GoToGamePlay(null);
			}
		}
		else if(type == FREEVIDEO_TYPE.SONG)
		{
			if (!isOpened)
			{
				AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, null);
			}
			else
			{
				Util.GoToGamePlay(idString);
				if (HomeManager.instance!=null)
				{
					HomeManager.instance.groundMusic.StopMusic();
				}
				
			}

		}
		else if (type == FREEVIDEO_TYPE.HOURLY)
		{
			// The gift is granted only when the shake check passes; claiming saves the current
			// time, which restarts the 30-minute countdown.
			if (ItweenShakeEffect.isShake())
			{
				Configuration.SetGiftTime("hourlygift_time", DateTime.Now.ToString());
				TopBar.instance.UpdateDiamond(5, Income_Type.HOURLY_GIFT);
			}
		}
	}

	/// <summary>
	/// Marks the row unlocked and records the unlock; ball and song rows then go straight to
	/// gameplay, while theme rows stay on this screen.
	/// </summary>
	public void Completed()
	{
		if (type == FREEVIDEO_TYPE.BALL)
		{
			transform.Find("Play").gameObject.SetActive(true);
			CoreData.SetOpenBall(idInt, 0);
			Util.GoToGamePlay(null);
		}
		else if (type == FREEVIDEO_TYPE.THEME)
		{
			transform.Find("Play").gameObject.SetActive(true);
			CoreData.SetOpenTheme(idInt);
		}
		else if (type == FREEVIDEO_TYPE.SONG)
		{
			transform.Find("Play").gameObject.SetActive(true);
			if (SongList.instance != null)
			{
				// Unlocks through the song list when it is open, otherwise directly in the saved
				// data.
				SongList.instance.OpenSongByID(idString);
			}
			else
			{
				CoreData.instance.SetOpenSong(idString, 0);
			}
			Util.GoToGamePlay(idString);
		}
	}

}
