/*
 * Static helpers shared across scenes: navigation to gameplay, popup creation under the current UI
 * root, and conversions between song files, leaderboard ids and titles. They also cover texture
 * and vector utilities, file-system checks, banner-aware layout, and the choice between the video
 * and shop offers when diamonds run short.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System.IO;
using System.Text;
using System;

public class Util : MonoBehaviour
{
	public static void GoToGamePlay(string songID = null)
	{
		// A null or empty id falls back to the current song; the scene loaded is Theme followed by
		// the theme selected for that song.
		if(string.IsNullOrEmpty(songID)) songID = CoreData.instance.GetCurrentSong().path;
		SceneFader.instance.FadeTo("Theme" + CoreData.GetSelectedTheme(songID).ToString(), songID);
    }

	public static void ShowMessage(string msg, int setFunc = 0)
	{
		var obj = Util.ShowPopUp("MessagePopup");

		// ShowPopUp returns null when neither a home nor a UI root is present, and then no message
		// is shown.
		if(obj != null)
		{
			obj.GetComponent<MessagePopup>().Set(msg, setFunc);
		}
    }

    public static Material GetBallMaterial(int id)
    {
        // Material files are numbered from 1, so id 0 loads BallMaterials/1.
        return Resources.Load<Material>(string.Format("BallMaterials/{0}", id + 1));
    }

	/// <summary>
	/// Returns a random value in [start, end) other than exclude. exclude must lie in that range,
	/// because the buffer has exactly end - start - 1 slots; e.g. start 0, end 4, exclude 2 picks
	/// from 0, 1 and 3.
	/// </summary>
	public static int RandomExclude(int start, int end, int exclude)
	{
		int[] temp = new int[end-start-1];

		int i = 0;
		for (int y = start; y < end; y++) {
			if(y != exclude)
			{
				temp[i] = y;
				i++;
			}
		}

		return temp[UnityEngine.Random.Range(0, temp.Length)];
	}

	public static string SongToMidi(string path)
	{
		// Maps a song file to its companion data file by extension, e.g. song.mp3 to song.bin.
		return path.Replace(".mp3", ".bin");
    }

    public static string SongToBoardId(string songId)
    {
        return songId.Replace(".mp3", string.Empty);
    }

	public static string BoardToSongId(string boardId)
    {
        // Inverse of SongToBoardId, except for the board Total, which has no song file.
        return boardId == "Total" ? boardId : boardId + ".mp3";
    }

	public static string GetAppUrl()
	{
        string store = "http://play.google.com/store/apps/details?id={0}";
        return store.Replace("{0}", Application.identifier);
	}

	/// <summary>
	/// Copies the pixels inside a circle and makes the rest transparent. The radius and centre come
	/// from integer halving, e.g. 64 x 64 gives radius 31 around (31, 31).
	/// </summary>
	public static Texture2D RoundTexture(Texture2D sourceTex)
	{
		int height = sourceTex.height;
		int width = sourceTex.width;

		float r = (sourceTex.height/2)-1;
		float centerX = (sourceTex.width/2)-1;
		float centerY = (sourceTex.height/2)-1;

		Color[] pixels = sourceTex.GetPixels(0,0,sourceTex.width,sourceTex.height);

		Texture2D result = new Texture2D(width, height);

		for(int i= 0; i < height * width; i++)
		{
			// Converts the flat row-by-row pixel index to coordinates, e.g. width 64 and i 130
			// give (2, 2).
			int iy = Mathf.FloorToInt((float)i / width);
			int ix = Mathf.FloorToInt(i - iy * width);
			if(r * r >= ((ix - centerX) * (ix - centerX) +  (iy - centerY) * (iy - centerY)) )
			{
				result.SetPixel(ix, iy, pixels[i]);
			}
			else
			{
				result.SetPixel(ix, iy, Color.clear);
			}
		}

		result.Apply();

		return result;
	}

    /// <summary>
    /// Parents the new popup under HomeManager when it exists, otherwise under UIController.ui;
    /// returns null when neither is available.
    /// </summary>
    public static GameObject ShowPopUp(string name)
    {
        Transform t = null;
        if (HomeManager.instance != null) t = HomeManager.instance.transform;
        else if (UIController.ui != null) t = UIController.ui.transform;

        if (t != null)
        {
            var prefab = Resources.Load<GameObject>("Prefabs/" + name);
            return Instantiate(prefab, t);
        }

        return null;
    }

    public static void RateUs() {
        SoundManager.instance.PlayGameButton();
        var link = GetAppUrl();
        if (string.IsNullOrEmpty(link) == false) {
            Application.OpenURL(link);
        }
        PlayerPrefs.SetInt("RateLater", 99);
        AnalyticHelper.ButtonClick(FIRE_EVENT.Button_Rate_Us);
    }

    public static string GetAndroidExternalStoragePath()
    {
        return SuperpoweredSDK.instance.AndroidSdCardPath();
    }

    public static string Base64Encode(string plainText)
    {
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    public static string Base64Decode(string base64EncodedData)
    {
        var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
        return Encoding.UTF8.GetString(base64EncodedBytes);
    }

    public static string FileNameToTitle(string name)
    {
        // Strips the extension and turns separators into spaces, e.g. my_song-name.mp3 becomes my
        // song name; results longer than 22 characters are cut to 22 and get "..." added.
        string s = name
            .Replace(".mp3", string.Empty)
            .Replace(".MP3", string.Empty)
            .Replace("-", " ")
            .Replace("_", " ")
            .Replace(",", " ");
        if(s.Length > 22)
        {
            s = s.Remove(22) + "...";
        }
        return s;
    }

    public static string GetParentFolder(string folder)
    {
        DirectoryInfo dir = new DirectoryInfo(folder);
        // Returns null for a root directory, which has no parent.
        if(dir != null && dir.Parent != null)
        {
            return dir.Parent.FullName;
        }
        return null;
    }

    /// <summary>
    /// Reading is tested by listing subdirectories; any exception there returns false.
    /// </summary>
    public static bool CanReadDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            try
            {
                var info = new DirectoryInfo(path);
                info.GetDirectories();
                return true;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Vector3 is a value type, so these helpers change and return a copy; the caller's variable is
    /// unchanged until the result is assigned.
    /// </summary>
    public static Vector3 SetPositionY(Vector3 position, float y)
    {
        position.y = y;
        return position;
    }

    public static Vector3 SetPositionX(Vector3 position, float x)
    {
        position.x = x;
        return position;
    }

    public static Vector3 SetPositionZ(Vector3 position, float z)
    {
        position.z = z;
        return position;
    }

    public static Vector3 SetPositionXY(Vector3 position, float x, float y)
    {
        position.x = x;
        position.y = y;
        return position;
    }

    public static Vector3 SetPositionYZ(Vector3 position, float y, float z)
    {
        position.z = z;
        position.y = y;
        return position;
    }

    /// <summary>
    /// Expects a child named ScrollView and raises its bottom edge by 80 units unless the banner
    /// failed, so the list is not hidden behind the banner.
    /// </summary>
    public static void UpdateBannerContent(Transform transform)
    {
        RectTransform scrollRect = transform.Find("ScrollView").GetComponent<RectTransform>();
        if (
            AdsManager.instance.GetBannerStatus() != AdNetwork.BANNER_STATUS.FAILED
        )
        {
            scrollRect.offsetMin = new Vector2(scrollRect.offsetMin.x, 80f);
        }
        else
        {
            scrollRect.offsetMin = new Vector2(scrollRect.offsetMin.x, 0f);
        }
    }

    public static void ShowNeedMore(int price, VIDEOREWARD rewardType, Transform extra = null)
    {
        // d is how many diamonds are missing, and integer division sets the threshold. E.g. at
        // price 300, holding 150 gives d 150 <= 200 and the video offer, while holding 50 gives d
        // 250 and the shop.
        var d = price - CoreData.instance.GetDiamonds();
        if (d <= price * 2 / 3)
        {
            var popup = Util.ShowPopUp("NeedDiamonds");
            popup.GetComponent<NeedDiamonds>().SetNeedMore(d, rewardType, extra);
            AnalyticHelper.NeedMore("popup_video");
        }
        else
        {
            var popup = Util.ShowPopUp("Shop");
            popup.GetComponent<Shop>().SetNeedMore(d);
            AnalyticHelper.NeedMore("popup_shop");
        }
    }
}
