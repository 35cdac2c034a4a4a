/*
 * Debug popup that shows the app's service keys and tokens with copy buttons, flips the debug,
 * Superpowered, auto-play and neon-tile flags, forces a theme, lists remote config values and
 * resets saved progress. Start caches the "Window" child first, because every Update*State helper
 * looks up its toggle rows under it. Each Update*State helper shows whichever of a row's
 * Enable/Disable children matches the current flag, and all but the neon one also write that flag
 * to PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Extensions;
using Facebook.Unity;
using Facebook.Unity.Settings;

public class DevInfo : PopupUI
{
	private Transform container;
	public static DevInfo instance;
	public Dropdown themeSelection;

	private void Start()
	{
		// Exposes the open popup through a static field that other code reads.
		instance = this;
		container = transform.Find("Window");
		UpdateDebugState();
		UpdateSuperpoweredState();
		UpdateAutoPlayState();
		UpdateNeonState();
		// Each row under Window may have a "Value" text and a "Button"; the button copies whatever
		// that text shows when it is clicked, so rows filled in later, such as the Firebase token,
		// are copied with their final value.
		for (int i = 0; i < container.childCount; i++)
		{
			GameObject child = container.GetChild(i).gameObject;
			Text text = child.transform.Find("Value") != null ? child.transform.Find("Value").GetComponent<Text>() : null;
			if (child.transform.Find("Button") != null)
			{
				CopyButton(child.transform.Find("Button").GetComponent<Button>(), text);
			}

			switch (child.name)
			{
				case "Firebase":
					// The token arrives asynchronously; the text is set on the main thread, and
					// only when the task finished without being cancelled or faulting.
					Firebase.InstanceId.FirebaseInstanceId.DefaultInstance.GetTokenAsync().ContinueWithOnMainThread(task =>
					{
						if (!task.IsCanceled && !task.IsFaulted && task.IsCompleted)
						{
							text.text = task.Result;
						}
					});
					break;
				case "Facebook":
					text.text = FacebookSettings.AppId;
					break;
				case "Ironsource":
					text.text = ((AdIronSource)AdsManager.instance.adn).androidAppKey;
					break;
				case "Appsflyer":
					text.text = AdsManager.instance.GetComponent<AppsFlyerInit>().appsFlyerKey;
					break;
				case "Soomla":
					text.text = AdsManager.instance.GetComponent<SoomlaAdsTrackingManager>().appKey;
					break;
			}
		}
		// Dropdown index is one more than the forced theme: index 0 ("Auto") maps to -1, and
		// "Theme3 - Sea" at index 4 maps to theme 3.
		List<string> list = new List<string>() { "--- Auto --", "Theme0 - Empty", "Theme1 - Mountain", "Theme2 - Forest", "Theme3 - Sea", "Theme4 - Noel", "Theme5 - Easter", "Theme6 - Neon 1 ", "Theme7 - Neon 2" };
		themeSelection.ClearOptions();
		themeSelection.AddOptions(list);
		themeSelection.value = Configuration.instance.forceTheme + 1;
	}

	public void ThemeSelection_Change(int index)
	{
		// Undoes the +1 offset applied when the dropdown was filled and saves the choice under
		// "ForceTheme".
		Configuration.instance.forceTheme = index-1;
		PlayerPrefs.SetInt("ForceTheme", Configuration.instance.forceTheme);
	}

	public void ShowThemeSelection()
	{
		themeSelection.Show();
	}

	void CopyButton(Button button, Text value)
	{
		button.onClick.AddListener(
			() =>
			{
				SoundManager.instance.PlayGameButton();
				GUIUtility.systemCopyBuffer = value.text;
			});
	}

	public void ResetGame()
	{
		SoundManager.instance.PlayGameButton();
		// Wipes every PlayerPrefs key, then reloads the Init scene. LoadScene only switches scenes
		// on the next frame, so the in-memory resets below still run in this one.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		SceneManager.LoadScene("Init");
		Configuration.instance.gameloaded = false;
		RemoteFilesData.DeleteLocalFile("songlocal.csv");
		RemoteFilesData.instance.localSongList = new Dictionary<string, Item>();

		CoreData.instance.UpdateAchievement();
		Configuration.instance.InitSettings();
		CoreData.instance.SetDiamonds(15);
	}
	public void DebugMode_Click()
	{
		Configuration.instance.isDebug = !Configuration.instance.isDebug;
		SoundManager.instance.PlayGameButton();
		UpdateDebugState();
		if (Configuration.instance.isDebug)
		{
			// Passes the gap between 1000 and the current balance, for example 960 when 40
			// diamonds are held.
			TopBar.instance.UpdateDiamond(1000 - CoreData.instance.GetDiamonds(), Income_Type.NONE);
		}
	}
	public void Superpowered_Click()
	{
		// Stops the music that is playing before the audio engine flag is flipped.
		HomeManager.instance.groundMusic.StopMusic();
		SuperpoweredSDK.instance.PauseMusic();
        Configuration.instance.isSuperpowered = !Configuration.instance.isSuperpowered;
		SoundManager.instance.PlayGameButton();
		UpdateSuperpoweredState();
	}
	public void AutoPlay_Click()
	{
		Configuration.instance.isAutoPlay = !Configuration.instance.isAutoPlay;
		SoundManager.instance.PlayGameButton();
		UpdateAutoPlayState();
	}

    public void Neon_Click()
    {
        // Flips the neon-tiles remote value between 1 and 0 in memory and saves the new state
        // under "IsNeonTiles".
        RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Enable_NeonTiles] = RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles) ? 0 : 1;
        PlayerPrefs.SetInt("IsNeonTiles", RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles) ? 1 : 0);

        SoundManager.instance.PlayGameButton();
        UpdateNeonState();
	}

	void UpdateDebugState()
	{
		// The "Disable" child shows while the flag is on and "Enable" while it is off, so exactly
		// one of the two is visible.
		container.Find("Menu/DebugMode/Disable").gameObject.SetActive(Configuration.instance.isDebug);
		container.Find("Menu/DebugMode/Enable").gameObject.SetActive(!Configuration.instance.isDebug);
		PlayerPrefs.SetInt("IsDebug", Configuration.instance.isDebug ? 1 : 0);
	}
    void UpdateNeonState()
    {
        container.Find("Menu/Neon/Disable").gameObject.SetActive(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles));
        container.Find("Menu/Neon/Enable").gameObject.SetActive(!RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles));
    }
    void UpdateSuperpoweredState()
	{
		container.Find("Menu/Superpowered/Disable").gameObject.SetActive(Configuration.instance.isSuperpowered);
		container.Find("Menu/Superpowered/Enable").gameObject.SetActive(!Configuration.instance.isSuperpowered);
		PlayerPrefs.SetInt("IsSuperpowered", Configuration.instance.isSuperpowered ? 1 : 0);
	}
	void UpdateAutoPlayState()
	{
		container.Find("Menu/AutoPlay/Disable").gameObject.SetActive(Configuration.instance.isAutoPlay);
		container.Find("Menu/AutoPlay/Enable").gameObject.SetActive(!Configuration.instance.isAutoPlay);
		PlayerPrefs.SetInt("isAutoPlay", Configuration.instance.isAutoPlay ? 1 : 0);
	}

	public void ShowSetting_Click()
	{
		SoundManager.instance.PlayGameButton();
		transform.Find("Details").gameObject.SetActive(true);
		string remoteString = string.Empty;
		// Walks every RemoteCfg key in enum order and lists only the keys present in the remote
		// dictionary, as rich text with each value in red.
		foreach (RemoteCfg.Key enumValue in Enum.GetValues(typeof(RemoteCfg.Key)))
		{
			if (RemoteCfg.instance.RemoteDict.ContainsKey(enumValue))
			{
				string value = RemoteCfg.instance.RemoteDict[enumValue].ToString();
				// Long values are cut to their first 300 characters plus "...", so a 450-character
				// value shows 300 characters.
				if (value.Length > 300)
				{
					remoteString += enumValue.ToString() + ": <color='#FF0000'>" + value.Substring(0, 300) + "...</color>\n";
				}
				else
				{
					remoteString += enumValue.ToString() + ": <color='#FF0000'>" + value + "</color>\n";
				}
			}
		}
		transform.Find("Details/Scroll View/Viewport/Content/Text").GetComponent<Text>().text = remoteString;
	}
	public void CloseDetails()
	{
		SoundManager.instance.PlayGameButton();
		transform.Find("Details").gameObject.SetActive(false);
	}
	/// <summary>
	/// Declared with new rather than override, so it runs only when called through a DevInfo
	/// reference; it returns to the home screen before the base close.
	/// </summary>
	public new void Close()
	{
		HomeManager.instance.ShowHome();
		base.Close();
	}
}
