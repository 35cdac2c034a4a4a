/*
 * Builds the scrolling song list from RemoteFilesData, one row per song path, and handles each
 * row's play, preview, details and leaderboard buttons. Rows are stacked under a template by index
 * and kept in items, keyed by path, which is also how a clicked row is traced back to its Item.
 * UpdateItem fills a row from CoreData's best score, stars and unlock state. A play click starts
 * the song or unlocks it with diamonds, a rewarded video or a popup. Adding a song is paid for
 * freely, by video or by diamonds, and the choice is kept in buttonType until the file selector
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongList : MonoBehaviour
{
    public static SongList instance;
    /// <summary>
    /// Row spacing; it also sets the container height, so 12 songs make it 1800 tall.
    /// </summary>
    public static float itemHeight = 150;

    public GameObject item;
    public RectTransform container;
    public GameObject addSongFree;
    public Text addSongPrice;

    // 1 free, 2 by video, 3 by diamonds: how the song being added is paid
    [HideInInspector]
    public int buttonType;
    /// <summary>
    /// Paths must be unique across both song lists, because Add throws on a duplicate key.
    /// </summary>
    public Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        BuidListNew();
    }

    // one item a song, the local songs first
    public void BuidListNew()
    {
        // Clearing first lets the list be rebuilt without duplicate rows or keys.
        ClearAllItems();
        foreach (Item song in RemoteFilesData.instance.localSongList.Values)
        {
            AddItem(song);
        }
        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            AddItem(song);
        }
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, items.Count * itemHeight);
        addSongFree.SetActive(Configuration.IsFreeAddSong());
        addSongPrice.text = RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song).ToString();
    }

    void AddItem(Item song)
    {
        GameObject obj = Instantiate(item, item.transform.parent);
        // items.Count is the new row's index before it is added, so the third song becomes Song2
        // and sits 2 × 150 = 300 below the template.
        obj.name = "Song" + items.Count;
        obj.transform.localPosition = item.transform.localPosition + Vector3.down * itemHeight * items.Count;
        Transform t = obj.transform;
        // These listeners capture the row rather than the Item, so each click looks the song up
        // again by row; the board button uses the captured path directly.
        t.Find("Play").GetComponent<Button>().onClick.AddListener(() => Item_Click(t));
        t.Find("Preview").GetComponent<Button>().onClick.AddListener(() => Preview_Click(t));
        t.Find("Details").GetComponent<Button>().onClick.AddListener(() => Details_Click(t));
        t.Find("Board").GetComponent<Button>().onClick.AddListener(() => LeaderBoardUI.instance.Show(song.path));
        items.Add(song.path, obj);
        UpdateItem(song, obj);
        obj.SetActive(true);
    }

    void UpdateItem(Item song, GameObject obj)
    {
        Transform t = obj.transform;
        bool isLocal = RemoteFilesData.instance.IsLocalSong(song.path);
        t.Find("Name").GetComponent<Text>().text = song.name;
        t.Find("Best").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("BEST_X").Replace("{0}", CoreData.GetBestScore(song.path).ToString());
        int stars = CoreData.GetBestStars(song.path);
        Transform starContainer = t.Find("Stars");
        // Shows the first stars children; with 2 stars and 3 children, the third is hidden.
        for (int i = 0; i < starContainer.childCount; i++)
        {
            starContainer.GetChild(i).gameObject.SetActive(i < stars);
        }
        string state;
        // CoreData decides the state from the path and the song's type. Any state other than LOCK,
        // VIDEO and PUSH shows as playable.
        switch (CoreData.GetSongType(song.path, song.type))
        {
            case SONGTYPE.LOCK:
                state = song.diamonds.ToString();
                break;
            case SONGTYPE.VIDEO:
                state = LocalizationManager.instance.GetLocalizedValue("WATCH_A_VIDEO");
                break;
            case SONGTYPE.PUSH:
                state = LocalizationManager.instance.GetLocalizedValue("UNLOCK");
                break;
            default:
                state = LocalizationManager.instance.GetLocalizedValue("PLAY");
                break;
        }
        t.Find("Play/Text").GetComponent<Text>().text = state;
        // Details is offered only for local songs, and the leaderboard only for remote ones.
        t.Find("Details").gameObject.SetActive(isLocal);
        t.Find("Board").gameObject.SetActive(!isLocal);
    }

    Item GetSong(Transform itemTransform)
    {
        // Linear search over the rows; it returns null if the transform is not a row.
        foreach (KeyValuePair<string, GameObject> pair in items)
        {
            if (pair.Value.transform == itemTransform)
            {
                return GetSong(pair.Key);
            }
        }
        return null;
    }

    Item GetSong(string path)
    {
        // Remote songs are looked up first; a path in neither list throws KeyNotFoundException.
        if (RemoteFilesData.instance.songList.ContainsKey(path))
        {
            return RemoteFilesData.instance.songList[path];
        }
        return RemoteFilesData.instance.localSongList[path];
    }

    // the states of the songs again (a restored backup)
    public void ReloadSongs()
    {
        foreach (KeyValuePair<string, GameObject> pair in items)
        {
            // Refreshes texts and states in place, keeping row order and positions.
            UpdateItem(GetSong(pair.Key), pair.Value);
        }
    }

    public void ClearAllItems()
    {
        foreach (GameObject obj in items.Values)
        {
            Destroy(obj);
        }
        items.Clear();
    }

    public void ScrollToSong(string path)
    {
        // Throws if the path has no row. The row is refreshed, then the container is moved by the
        // row's offset: a row at y = -300 scrolls the container to 300.
        GameObject obj = items[path];
        UpdateItem(GetSong(path), obj);
        container.anchoredPosition = new Vector2(container.anchoredPosition.x, -obj.transform.localPosition.y);
    }

    public void Item_Click(Transform itemTransform)
    {
        SoundManager.instance.PlayGameButton();
        Item song = GetSong(itemTransform);
        switch (CoreData.GetSongType(song.path, song.type))
        {
            case SONGTYPE.OPEN:
                Util.GoToGamePlay(song.path);
                break;
            case SONGTYPE.LOCK:
                // With enough diamonds, the price is taken through TopBar, which also refreshes
                // the shown balance, and the song is recorded as opened at that price. Otherwise
                // the need-more popup gets the price and the row.
                if (CoreData.instance.GetDiamonds() >= song.diamonds)
                {
                    TopBar.instance.UpdateDiamond(-song.diamonds, Income_Type.NONE);
                    CoreData.instance.SetOpenSong(song.path, song.diamonds, true);
                    UpdateItem(song, itemTransform.gameObject);
                }
                else
                {
                    Util.ShowNeedMore(song.diamonds, VIDEOREWARD.UNLOCKSONG, itemTransform);
                }
                break;
            case SONGTYPE.VIDEO:
                AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, itemTransform);
                break;
            case SONGTYPE.PUSH:
                // The song is set in this static field before the popup is shown.
                UnlockPushSong.songid = song.path;
                Util.ShowPopUp("UnlockPushSong");
                break;
        }
    }

    // the reward of a video watched for the song of this item
    public void OpenSong(Transform itemTransform)
    {
        Item song = GetSong(itemTransform);
        // Opened at a price of 0, since no diamonds were spent.
        CoreData.instance.SetOpenSong(song.path, 0, true);
        UpdateItem(song, itemTransform.gameObject);
    }

    public void OpenSongByID(string path)
    {
        // Throws if no row exists for the path.
        OpenSong(items[path].transform);
    }

    public void Preview_Click(Transform itemTransform)
    {
        Item song = GetSong(itemTransform);
        AnalyticHelper.PreviewSong_Click(song.path);
        HomeManager.instance.groundMusic.PlaySong(song);
    }

    public void Details_Click(Transform itemTransform)
    {
        SoundManager.instance.PlayGameButton();
        Util.ShowPopUp("SongDetails").GetComponent<SongDetails>().SetSong(GetSong(itemTransform));
    }

    public void AddSong_Click(int type)
    {
        SoundManager.instance.PlayGameButton();
        // When adding is free, the type becomes 1 whatever button was pressed. Type 2 waits for
        // the rewarded video, while 1 and 3 go to the file selector check.
        buttonType = Configuration.IsFreeAddSong() ? 1 : type;
        if (buttonType == 2)
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UPLOADSONG);
        }
        else
        {
            PrepareShowFileSelector();
        }
    }

    public void PrepareShowFileSelector()
    {
        int price = RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song);
        // Only the diamond route checks the balance. Example: a price of 50 with 30 diamonds
        // switches to the video route.
        if (buttonType == 3 && CoreData.instance.GetDiamonds() < price)
        {
            // the video that makes up for the diamonds pays for the song
            buttonType = 2;
            Util.ShowNeedMore(price, VIDEOREWARD.UPLOADSONG);
            return;
        }
        Util.ShowPopUp("FileSelector");
    }
}
