/*
 * Song details popup for a local song; SetSong must run before Remove, which deletes the song, its
 * best score and stars keys, rebuilds the song list and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongDetails : PopupUI {

    public Text title;

    private Item song;

    private void Awake()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.SONG_DETAILS);
    }

    public void SetSong(Item song)
    {
        this.song = song;
        title.text = song.name;
    }

    public void Remove()
    {
        AnalyticHelper.FireEvent(FIRE_EVENT.LocalSong_Remove, null);
        RemoteFilesData.instance.RemoveSongLocal(song.path);
        PlayerPrefs.DeleteKey("bestscore" + song.path);
        PlayerPrefs.DeleteKey("beststars" + song.path);
        SongList.instance.BuidListNew();
        Close();
    }

}
