/*
 * Leaderboard popup with a friends tab and a global tab for one board, either "Total" or a song
 * board. SetupBoard clears the cached lists when the board changes and opens the friends tab.
 * ShowLeaderBoard then shows a spinner while a load is in flight, starts a load, or redraws the
 * cached list. Friend entries arrive from CoreUser through the onFriendLoaded event. Global
 * entries come from up to two Firebase queries on LeaderBoards/boardID, followed by one Users
 * profile fetch per entry. InsertEntries rebuilds the rows, and activedGlobal keeps a late result
 * for the hidden tab from being drawn.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using System.Collections;
using System.Collections.Generic;
using Firebase;
using Firebase.Extensions;

public class BoardManager : PopupUI
{
    public Sprite bgMe;
    public Sprite bgDefault;

    public Sprite avatarDefault;
    public Sprite rankBgDefault;

    public Sprite total_rank1;
    public Sprite total_rank2;
    public Sprite total_rank3;

    public Sprite song_rank1;
    public Sprite song_rank2;
    public Sprite song_rank3;

    public Text titleText;
    public Text tab1Text;
    public Text tab2Text;

    List<BoardItem> boardItems = new List<BoardItem>();
    public RectTransform container;

    public GameObject activeTab;
    public BoardItem boardItem;
    public BoardItem boardItemMe;

    public GameObject friendButton;
    public GameObject globalButton;
    string boardID;
    int myScore;
    long myRank;
    float positionY;

    int currentEntry;

    List<UserEntry> globalList;
    List<UserEntry> friendList;

    /// <summary>
    /// Set in Awake. BoardItem reads its sprites through this reference.
    /// </summary>
    public static BoardManager instance;

    public GameObject loading;
    public GameObject facebookLogin;

    bool activedGlobal = false;
    bool isLoadingFriend;
    bool isLoadingGlobal;

    /// <summary>
    /// Number of global rows aimed for is limit * 2, so 20.
    /// </summary>
    int limit = 10;
	/// <summary>
	/// Caps the first global query, so myRank is at most 999. BoardItem shows that value as "999+".
	/// </summary>
	public static int maximumRankLoaded = 999;
    CoreUser.FriendLoadedHandler friendloadedHandler;
    CoreUser.LoggedHandler loggedHandler;

    void Awake()
    {
        instance = this;
        SubscribeHandlers();
        Util.UpdateBannerContent(transform);
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LEADERBOARD);
    }

    void SubscribeHandlers()
    {
        // The delegates are kept in fields so OnDestroy can remove the same instances from
        // CoreUser's events.
        friendloadedHandler = new CoreUser.FriendLoadedHandler(FriendLoaded);
        loggedHandler = new CoreUser.LoggedHandler(UserLogged);
        CoreUser.instance.onFriendLoaded += friendloadedHandler;
        CoreUser.instance.onLogged += loggedHandler;

    }
    /// <summary>
    /// Rebuilds all rows from a list. A result for the tab that is not active is ignored. Global
    /// entries are sorted by ascending rank because the two queries append them in descending rank
    /// order, e.g. ranks 5..1 followed by 20..6.
    /// </summary>
    void InsertEntries(List<UserEntry> entries, bool isGlobal = false)
    {
        if (isGlobal)
        {
            if (!activedGlobal) return;
            entries.Sort((x, y) => x.ranks[boardID].CompareTo(y.ranks[boardID]));
        }
        else
        {
            if (activedGlobal) return;
        }

        // Rows from the previous draw are destroyed rather than reused, so InsertEntry
        // instantiates fresh ones.
        for (int i = 0; i < boardItems.Count; i++)
        {
            Destroy(boardItems[i].gameObject);
        }
        boardItems.Clear();

        loading.SetActive(false);

        currentEntry = 0;
        positionY = 0;

        if (gameObject.activeSelf)
        {

            // With inlist true, the first row starts 50 units down and the pinned own-row item is
            // always shown.
            bool inlist = true;
            // Defaults to the global count in myRank. If the player appears in the list, the
            // player's own rank from the list is used instead.
            long rankme = myRank;

            if (inlist) positionY += 50;
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].auId == CoreUser.instance.user.auId)
                {
                    rankme = entries[i].ranks[boardID];
                }
                InsertEntry(entries[i]);
            }
            // Content height is 50 + 105 per row + 150. For example, 20 rows give 50 + 2100 + 150
            // = 2300.
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 150);

            if (inlist)
            {
                boardItemMe.gameObject.SetActive(true);
                boardItemMe.SetupMe(rankme, myScore, CoreUser.instance.user.photoUrl);
            }
            else
            {
                boardItemMe.gameObject.SetActive(false);
            }

            if (isGlobal)
            {
                // myRank 1 means no other score at or above the player's was found. Together with
                // a stored score for this board, the player is recorded as top 1 and the
                // high-score achievement is checked.
                if (myRank == 1 && CoreUser.instance.user.scores.ContainsKey(boardID)) {
                    PlayerPrefs.SetInt("istop1", 1);
                    AchievementObj.CheckTypes(new AchievementType[] { AchievementType.HIGHEST_SCORE });
                }
            }
        }
    }

    void InsertEntry(UserEntry entry)
    {
        // The row pool grows only when the current index passes its end. The new clone is parented
        // beside the template.
        if (currentEntry >= boardItems.Count)
        {
            GameObject item = Instantiate(boardItem.gameObject);
            boardItems.Add(item.GetComponent<BoardItem>());
            item.transform.SetParent(boardItem.transform.parent, false);
        }

        boardItems[currentEntry].gameObject.SetActive(true);
        boardItems[currentEntry].Setup(entry, boardID);
        // The offset is added to the clone's local position one frame later, through DelayUpdate.
        // Each row sits 105 units below the previous one, e.g. 50, 155, 260.
        StartCoroutine(DelayUpdate(boardItems[currentEntry].gameObject, Vector3.down * positionY));
        positionY += 105;
        currentEntry++;
    }

    /// <summary>
    /// Waits one frame before moving the row. The null check covers a row destroyed by a rebuild
    /// during that frame.
    /// </summary>
    IEnumerator DelayUpdate(GameObject item, Vector3 localPosition) 
    {
        yield return null;
        if (item != null)
        {
            item.transform.localPosition += localPosition;
        }
    }

    #region External Function
    public void ShowFriendsBoard()
    {
        friendButton.SetActive(true);
        globalButton.SetActive(false);
        ShowLeaderBoard();
    }

    public void ShowGlobalBoard()
    {
        friendButton.SetActive(false);
        globalButton.SetActive(true);
        ShowLeaderBoard(true);
    }



    public void FacebookLogin_Click()
    {
        SoundManager.instance.PlayGameButton();
        CoreUser.instance.FacebookLogin();
    }
    /// <summary>
    /// Resets the scroll position and always ends on the friends tab. Cached lists and myScore are
    /// replaced only when the board id changes, so reopening the same board reuses them and keeps
    /// the first score passed in.
    /// </summary>
    public void SetupBoard(string boardID, int myScore)
    {
        container.anchoredPosition = Vector2.zero;

        gameObject.SetActive(true);

        if (this.boardID != boardID)
        {
            if (boardID == "Total")
            {
                titleText.text = LocalizationManager.instance.GetLocalizedValue("LEADERBOARD");
            }
            else
            {
                // The song title is found by turning the board id into a song id and indexing the
                // song list.
                titleText.text = RemoteFilesData.instance.songList[Util.BoardToSongId(boardID)].name;
            }


            this.boardID = boardID;
            this.myScore = myScore;
            globalList = null;
            friendList = null;

            isLoadingFriend = false;
            isLoadingGlobal = false;
        }

        ShowFriendsBoard();
    }
    #endregion

    #region Show HighScore
    /// <summary>
    /// activedGlobal is set before anything else so that results already in flight for the other
    /// tab are rejected by InsertEntries. Without a signed-in user, only the login button is shown
    /// and nothing loads.
    /// </summary>
    void ShowLeaderBoard(bool isGlobal = false)
    {
        activedGlobal = isGlobal;

        boardItemMe.gameObject.SetActive(false);

        if (CoreUser.instance.user != null)
        {
            facebookLogin.SetActive(false);
            friendButton.transform.parent.gameObject.SetActive(true);
            globalButton.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            facebookLogin.SetActive(true);
            friendButton.transform.parent.gameObject.SetActive(false);
            globalButton.transform.parent.gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < boardItems.Count; i++)
        {
            boardItems[i].gameObject.SetActive(false);
        }

        // Each tab has three states: loading, which only shows the spinner; not loaded (null),
        // which starts a load; or cached, which draws right away.
        if (isGlobal)
        {
            if (isLoadingGlobal)
            {
                loading.SetActive(true);
            }
            else if (globalList == null)
            {
                AnalyticHelper.Rank_View(FIRE_EVENT.Global_Rank_View, boardID);
                // The empty list marks a load as started. A failed first query resets it to null
                // so the next visit retries.
                globalList = new List<UserEntry>();
                loading.SetActive(true);
                isLoadingGlobal = true;

                // Returns up to 999 scores at or above myScore, in ascending order.
                FirebaseSDK.instance.db.Child("LeaderBoards").Child(boardID)
                    .OrderByValue().StartAt(myScore).LimitToFirst(maximumRankLoaded).GetValueAsync()
                    .ContinueWithOnMainThread(task =>
                    {
                        if (task == null || task.IsFaulted || task.IsCanceled || task.Result == null)
                        {
                            HandleError(task.Exception?.ToString());
                            isLoadingGlobal = false;
                            globalList = null;
                            loading.SetActive(false);
                            return;
                        }
                        else if (task.IsCompleted)
                        {
                            // Number of scores at or above the player's own, used as the player's
                            // rank.
                            myRank = task.Result.ChildrenCount;

                            long i = 0;
                            // Only the last 20 children, which are the highest scores, are kept,
                            // ranked from the top down. With 35 children, total is 15. Children 16
                            // to 35 are kept with ranks 20 down to 1. With 5 children, total is
                            // negative and all 5 are kept with ranks 5 to 1.
                            long total = (task.Result.ChildrenCount - limit * 2);
                            foreach (DataSnapshot snapshot in task.Result.Children)
                            {
                                i++;
                                if (i <= total) continue;
                                var entry = new UserEntry(snapshot, boardID, task.Result.ChildrenCount + 1 - i);
                                globalList.Add(entry);
                            }

                            
                            // Fewer than 20 entries above the player means the list is topped up
                            // with the highest scores below myScore.
                            if (globalList.Count < limit * 2)
                            {
                                long rank = globalList.Count;
                                // LimitToLast returns the highest scores below myScore, still in
                                // ascending order. For that reason ranks are counted down from the
                                // bottom of the combined list.
                                FirebaseSDK.instance.db.Child("LeaderBoards").Child(boardID)
                                .OrderByValue().EndAt(myScore - 1).LimitToLast(limit * 2 - globalList.Count).GetValueAsync()
                                .ContinueWithOnMainThread(task2 =>
                                {
                                    if (task2 == null || task2.IsFaulted || task2.IsCanceled)
                                    {
                                        HandleError(task2.Exception?.ToString());
                                    }
                                    else if (task2.IsCompleted)
                                    {
                                        if (task2.Result != null)
                                        {
                                            // With 5 entries already present and 15 children
                                            // returned, rank starts at 20 and falls to 6 across
                                            // the children.
                                            rank = rank + task2.Result.ChildrenCount;
                                            foreach (DataSnapshot snapshot in task2.Result.Children)
                                            {
                                                var entry = new UserEntry(snapshot, boardID, rank);
                                                globalList.Add(entry);
                                                rank--;
                                            }
                                        }
                                    }

                                    // Runs whether or not the second query succeeded, so a failure
                                    // still shows the partial list.
                                    UpdateEntries();
                                });
                            }
                            else
                            {
                                UpdateEntries();
                            }

                        }
                    });
            }
            else
            {
                InsertEntries(globalList, true);
            }
        }
        else
        {
            if (isLoadingFriend)
            {
                loading.SetActive(true);
            }
            else if (friendList == null)
            {
                loading.SetActive(true);
                isLoadingFriend = true;
                AnalyticHelper.Rank_View(FIRE_EVENT.Friend_Rank_View, boardID);
                CoreUser.instance.ReloadFriends();
            }
            else
            {
                InsertEntries(friendList);
            }
        }
    }

    //handle error firebase
    void HandleError(string error)
    {
        Debug.Log(error);
    }
    /// <summary>
    /// Fetches each entry's user profile. When the number of finished callbacks equals the list
    /// size, the loading flag is cleared and the list is drawn. An empty list is drawn at once,
    /// because the loop then starts no fetches.
    /// </summary>
    void UpdateEntries()
    {
        int itemDone = 0;
        if (globalList.Count == 0)
        {
            isLoadingGlobal = false;
            InsertEntries(globalList, true);
        }

        foreach(var entry in globalList){
            FirebaseSDK.instance.db.Child("Users").Child(entry.auId).GetValueAsync()
                .ContinueWithOnMainThread(task =>
                {
                    if (task == null || task.IsFaulted || task.IsCanceled)
                    {
                        HandleError(task.Exception?.ToString());
                    }
                    else if (task.IsCompleted)
                    {
                        if (task.Result != null)
                        {
                            // The leaderboard score is saved before Bind and written back after
                            // it, so the displayed score comes from the LeaderBoards query.
                            int score = entry.scores[boardID];
                            entry.Bind(task.Result);
                            entry.scores[boardID] = score;
                        }
                    }

                    // Failed fetches are counted too, so one bad profile does not stop the list
                    // from being drawn.
                    itemDone++;

                    if (itemDone == globalList.Count)
                    {
                        isLoadingGlobal = false;
                        InsertEntries(globalList, true);
                    }
                });
        }
    }

    /// <summary>
    /// Handler for CoreUser's onLogged event. While the popup is open, it hides the login button
    /// and shows the spinner.
    /// </summary>
    void UserLogged()
    {
        if (gameObject.activeSelf)
        {
            loading.SetActive(true);
            facebookLogin.SetActive(false);
        }

    }
    /// <summary>
    /// Handler for onFriendLoaded. It stores the friend list for the current board. If the popup is
    /// open, it switches to and redraws the friends tab, even when the global tab was showing.
    /// </summary>
    void FriendLoaded()
    {
        isLoadingFriend = false;
        friendList = CoreUser.instance.GetFriendList(boardID);
        if (gameObject != null && gameObject.activeSelf)
        {
            ShowFriendsBoard();
        }
    }


    #endregion


    /// <summary>
    /// Unsubscribes so that CoreUser events no longer call into a destroyed popup.
    /// </summary>
    void OnDestroy()
    {
        CoreUser.instance.onFriendLoaded -= friendloadedHandler;
        CoreUser.instance.onLogged -= loggedHandler;
    }
}
