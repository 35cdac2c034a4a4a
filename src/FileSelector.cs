/*
 * File browser popup for picking an mp3 from device storage and importing it as a local song. The
 * storage roots come from a '|'-separated string, and the open folder is kept in PlayerPrefs so
 * browsing resumes where it stopped. BuildList draws the root list or the open folder's subfolders
 * and files as rows stacked by a running Y offset. Choosing a file goes through ImportConfirm and
 * then Confirm_Yes, which charges or uses the free add, measures BPM, stores the song and closes
 * the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileSelector : PopupUI
{
	public GameObject itemFile;
	public GameObject itemFolder;
	public GameObject upButton;
	public GameObject confirmObj;
	private List<GameObject> buttonList;
	public static FileSelector instance;
	public string currentFolder;
	/// <summary>
	/// Starts empty, so with no storage path known the root list has no entries.
	/// </summary>
	private string[] mainFolders = new string[0];
	/// <summary>
	/// Running vertical offset for the next row; it grows by SongList.itemHeight per row and sizes
	/// the scroll content.
	/// </summary>
	private float positionY;
	public RectTransform container;

	public Item song;
	private void Awake()
	{
		instance = this;
		AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.SELECT_LOCALSONG);
	}
	void Start()
	{
		Util.UpdateBannerContent(transform);

		currentFolder = GetCurrentFolder();
		buttonList = new List<GameObject>();

		string storagePaths = Util.GetAndroidExternalStoragePath();

		if (!string.IsNullOrEmpty(storagePaths))
		{
			mainFolders = storagePaths.Split('|');
		}

		// A saved folder that no longer exists is cleared, and the root list is shown instead.
		if (!string.IsNullOrEmpty(currentFolder) && !Directory.Exists(currentFolder))
		{
			SetCurrentFolder(null);
			BuildList();
		}
		else
		{
			// With a valid or empty saved folder, nothing is built unless storage roots are known.
			if (!string.IsNullOrEmpty(storagePaths))
			{
				BuildList();
			}
		}
	}

	public void BuildList()
	{
		if (container != null)
		{
			container.anchoredPosition = Vector2.zero;
			positionY = 0;
			if (!string.IsNullOrEmpty(currentFolder))
			{
				upButton.SetActive(true);
			}
			else
			{
				upButton.SetActive(false);
				// At the root the up button is hidden, so the offset starts one row negative and
				// the first row moves up into its space.
				positionY -= SongList.itemHeight;
			}
			foreach (GameObject button in buttonList)
			{
				Destroy(button);
			}
			buttonList = new List<GameObject>();
			// With only one storage root, the root list is skipped and that root is opened
			// directly.
			if (string.IsNullOrEmpty(currentFolder) && mainFolders.Length == 1)
			{
				SetCurrentFolder(mainFolders[0]);
			}

			if (string.IsNullOrEmpty(currentFolder))
			{
				for (int i = 0; i < mainFolders.Length; i++)
				{
					if (Util.CanReadDirectory(mainFolders[i]))
					{
						// Roots are labelled by their index, e.g. "Storage 0", and unreadable ones
						// are left out.
						AddButton("Storage " + i, mainFolders[i], FileSelectorItem.ITEM_TYPE.FOLDER);
					}
				}
			}
			else
			{
				if (!Directory.Exists(currentFolder))
				{
					Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("FAILED_LOAD_FOLDER") + currentFolder ,0);
					return;
				}
				try
				{
					DirectoryInfo directory = new DirectoryInfo(currentFolder);

					DirectoryInfo[] folders = directory.GetDirectories();
					for (int i = 0; i < folders.Length; i++)
					{
						if (Util.CanReadDirectory(folders[i].FullName))
						{
							AddButton(folders[i].Name, folders[i].FullName, FileSelectorItem.ITEM_TYPE.FOLDER);
						}
					}
					FileInfo[] files = directory.GetFiles();
					for (int i = 0; i < files.Length; i++)
					{
						// Files already imported as local songs are not offered again.
						if (RemoteFilesData.instance.localSongList.ContainsKey(files[i].FullName))
						{
							continue;
						}
						// The extension is the text after the last dot, compared
						// case-insensitively, so "Track.MP3" is listed; a name without a dot is
						// compared as a whole.
						string[] check = files[i].Name.Split('.');
						string last = check[check.Length - 1];

						if (last.ToLower() == "mp3")
						{
							AddButton(files[i].Name, files[i].FullName, FileSelectorItem.ITEM_TYPE.FILE);
						}
					}
					// Content height covers all rows plus 300 units of padding; this runs only
					// when a folder is open.
					container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 300);
				}
				catch (System.Exception ex)
				{
					// Any I/O error while listing, such as denied access, is shown as a message
					// rather than thrown.
					Util.ShowMessage(ex.ToString(), 0);
				}
			}
		}
	}

	/// <summary>
	/// Clones the file or folder template, fills it in, and places it under the file template's
	/// parent while keeping its local layout.
	/// </summary>
	void AddButton(string name, string path, FileSelectorItem.ITEM_TYPE type)
	{
		name = Util.FileNameToTitle(name);
		GameObject button = null;

		if (type == FileSelectorItem.ITEM_TYPE.FILE)
		{
			button = Instantiate(itemFile);
		}
		else
		{
			button = Instantiate(itemFolder);
		}
		button.SetActive(true);
		button.GetComponent<FileSelectorItem>().SetValues(name, path, type);
		button.transform.SetParent(itemFile.transform.parent, false);

		// The row offset is captured now but applied one frame later. For example, in an open
		// folder the third row is moved down by two item heights.
		StartCoroutine(DelayUpdate(button, Vector3.down * positionY));
		buttonList.Add(button);
		positionY += SongList.itemHeight;
	}

	IEnumerator DelayUpdate(GameObject item, Vector3 localPosition)
	{
		// Waits a frame, then adds the offset to the position inherited from the template; the
		// null check skips rows destroyed by a rebuild in between.
		yield return null;
		if (item != null)
		{
			item.transform.localPosition = item.transform.localPosition + localPosition;
		}
	}

	public void Up_Click()
	{
		SoundManager.instance.PlayGameButton();
		if (!string.IsNullOrEmpty(currentFolder))
		{

			// Going up from a storage root returns to the list of roots.
			for (int i = 0; i < mainFolders.Length; i++)
			{
				if (currentFolder == mainFolders[i])
				{
					SetCurrentFolder(null);
					BuildList();
					return;
				}
			}

			string parent = Util.GetParentFolder(currentFolder);
			if (parent != null && Util.CanReadDirectory(parent))
			{
				SetCurrentFolder(parent);

				// If the parent is itself a root, the folder is cleared so the list of roots is
				// shown.
				for (int i = 0; i < mainFolders.Length; i++)
				{
					if (currentFolder == mainFolders[i])
					{
						SetCurrentFolder(null);
						break;
					}
				}

				BuildList();
			}
			else
			{
				// An unreadable or missing parent also falls back to the list of roots.
				SetCurrentFolder(null);
				BuildList();
			}
		}
	}

	/// <summary>
	/// Persists the folder under "CurrentFolder" so the next open of the popup resumes there.
	/// </summary>
	public void SetCurrentFolder(string folder)
	{
		PlayerPrefs.SetString("CurrentFolder", folder);
		currentFolder = folder;
	}
	public string GetCurrentFolder()
	{
		return PlayerPrefs.GetString("CurrentFolder", null);
	}

	public void ImportConfirm(Item song)
	{
		SoundManager.instance.PlayGameButton();
		this.song = song;

		confirmObj.SetActive(true);
		confirmObj.transform.Find("Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("ASK_IMPORT") +"\n<color='#00E031'>" + song.name + "</color>";
		confirmObj.transform.Find("Buttons").gameObject.SetActive(true);

	}

	public void Confirm_Yes()
	{
		SoundManager.instance.PlayGameButton();
		// Button type 1 uses up the free add, type 3 deducts the remote upload price in diamonds,
		// and other types charge nothing here.
		if (SongList.instance.buttonType == 1)
		{
			Configuration.SetFreeAddSongOff();
		}
		else if (SongList.instance.buttonType == 3)
		{
			TopBar.instance.UpdateDiamond(-RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song), Income_Type.NONE);
		}
		AnalyticHelper.LocalSongAdd(SongList.instance.buttonType);

		// The yes/no buttons are hidden while importing so the import cannot be confirmed twice.
		confirmObj.transform.Find("Buttons").gameObject.SetActive(false);
		confirmObj.transform.Find("Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("IMPORTING");

		StartCoroutine(Importing(song));
	}
	public void Confirm_No()
	{
		SoundManager.instance.PlayGameButton();
		confirmObj.SetActive(false);
	}

	IEnumerator Importing(Item song)
	{
		// Waits one frame so the "importing" text is drawn before the BPM analysis runs on this
		// thread.
		yield return null;
		float[] bpmResult = SuperpoweredSDK.instance.GetBPM(song.path);
		// Uses the first two values returned by the BPM analysis.
		song.UpdateBPM(bpmResult[0], bpmResult[1]);
		RemoteFilesData.instance.AddSongLocal(song);
		SongList.instance.BuidListNew();
		confirmObj.transform.Find("Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("SUCCESSFULLY");
		// Leaves the success message up for half a second before closing.
		yield return new WaitForSeconds(0.5f);
		Close();
	}
}
