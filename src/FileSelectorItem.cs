/*
 * One row in the file browser, holding a display name, a full path and a file-or-folder kind.
 * Clicking a file asks the browser to confirm an import; clicking a folder opens it. In debug mode
 * folders also show an "Add" button that imports every mp3 under them recursively.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileSelectorItem : MonoBehaviour
{
	public Text title;
	private string path;
	private ITEM_TYPE type;

	public enum ITEM_TYPE
	{
		FILE,
		FOLDER
	}
	public void SetValues(string name, string path, ITEM_TYPE type)
	{
		title.text = name;

		this.type = type;
		this.path = path;

		// The "Add" button is only turned on here, for folders in debug mode; rows start from the
		// template's state.
		if (Configuration.instance.isDebug)
		{
			if (type == ITEM_TYPE.FOLDER)
			{
				transform.Find("Add").gameObject.SetActive(true);
			}
		}

	}

	public void Item_Click()
	{
		SoundManager.instance.PlayGameButton();
		if (type == ITEM_TYPE.FILE)
		{
			// The title shown, already converted for display, becomes the song name.
			FileSelector.instance.ImportConfirm(new Item(path, title.text, 100,1,0, SONGTYPE.OPEN.ToString(), 0));
		}
		else
		{
			FileSelector.instance.SetCurrentFolder(path);
			FileSelector.instance.BuildList();
		}
	}

	public void Folder_Add()
	{
		SongList.instance.ClearAllItems();
		ScanDirectories(path);
		SongList.instance.BuidListNew();
		FileSelector.instance.Close();
	}

	/// <summary>
	/// Depth-first scan: mp3 files in this folder are added before its subfolders are visited,
	/// paths already known as local songs are skipped, and unreadable subfolders are passed over.
	/// </summary>
	public void ScanDirectories(string dirPath)
	{
		DirectoryInfo directory = new DirectoryInfo(dirPath);
		
		FileInfo[] files = directory.GetFiles();
		for (int i = 0; i < files.Length; i++)
		{
			string[] check = files[i].Name.Split('.');
			string last = check[check.Length - 1];

			if (last.ToLower() == "mp3" && !RemoteFilesData.instance.IsLocalSong(files[i].FullName))
			{
				Item song = new Item(files[i].FullName, files[i].Name, 100,0f,0, SONGTYPE.OPEN.ToString(), 0);
				RemoteFilesData.instance.AddSongLocal(song);
			}
		}
		DirectoryInfo[] folders = directory.GetDirectories();
		for (int i = 0; i < folders.Length; i++)
		{
			if (Util.CanReadDirectory(folders[i].FullName))
			{
				ScanDirectories(folders[i].FullName);
			}
		}
	}
}
