/*
 * Offers a song for a reward ad; the static songid must be set before the popup starts, because
 * Start looks up its name in songList. Both buttons clear songid and close.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockPushSong : PopupUI {

    public static string songid;

    public Text title;

    void Start () {
        title.text = LocalizationManager.instance.GetLocalizedValue("PERRMANENTLY_UNLOCK").Replace("{0}", "<color='#00E031'>" + RemoteFilesData.instance.songList[songid].name + "</color>");
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.UNLOCK_PUSH_SONG);
	}

    public void Unlock_Click()
    {
        SoundManager.instance.PlayGameButton();        
        // When the song has a row in the list, its transform is passed with the ad request;
        // otherwise the request goes without one.
        if (SongList.instance != null && songid != null && SongList.instance.items.ContainsKey(songid))
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, SongList.instance.items[songid].transform);
        }
        else
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG);
        }
        AnalyticHelper.FireString("PushNewSong_Unlock");
        songid = null;
        Close();
    }    

    public void Cancel()
    {
        songid = null;
        Close();
    }
}
