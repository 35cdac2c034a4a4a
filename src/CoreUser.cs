/*
 * Signs the player in with Facebook and Firebase, keeps their profile, scores and friends in step
 * with the Firebase Realtime Database, and exports all users as CSV. CoreUser is a persistent
 * singleton. Its Start inits Facebook, and a cached token leads to AuthStateChanged, which builds
 * the player's UserEntry. On the first login per device, an existing server record overwrites
 * local PlayerPrefs, while a missing one is seeded from local data. Friends flow from the Graph
 * /me/friends list, through the Links node that maps Facebook ids to auth ids, into Users records
 * bound onto UserEntry objects, with events raised at the end. UserEntry writes its data as
 * multi-path updates to Users, LeaderBoards and Links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Firebase.Database;
using Facebook.MiniJSON;
using Firebase.Auth;
using Firebase.Extensions;

public class CoreUser : MonoBehaviour
{
    /// <summary>
    /// Raised by CompletedLoadFriend, which runs after the friend load succeeds, fails or finds no
    /// friends.
    /// </summary>
    public delegate void FriendLoadedHandler();
    public event FriendLoadedHandler onFriendLoaded;
    /// <summary>
    /// Raised at the end of AuthStateChanged once the player entry exists, before any server read
    /// it started has finished.
    /// </summary>
    public delegate void LoggedHandler();
    public event LoggedHandler onLogged;
    public static CoreUser instance;
    public UserEntry user;
    /// <summary>
    /// Entries are created in HandleLoadFriends with only fbId and auId set, then filled in by
    /// ReloadFriends through Bind.
    /// </summary>
    List<UserEntry> friendList = new List<UserEntry>();
    [HideInInspector]
    public bool loadedFriend;
    /// <summary>
    /// The first instance survives scene loads and later copies destroy themselves, so one object
    /// owns the user and the event subscribers.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
        InitializeFacebook();
    }
    /// <summary>
    /// Reads the whole Users node in one request and turns it into a CSV; failed or cancelled reads
    /// are dropped with no message.
    /// </summary>
    void GetStats()
    {
        FirebaseSDK.instance.db.Child("Users").GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task == null || task.IsCanceled || task.IsFaulted || task.Result == null) { }
            else if (task.IsCompleted)
            {
                StartCoroutine(ParseStatsData(task.Result));
            }
        });
    }
    /// <summary>
    /// The header and every row walk songList.Values in the same order, so song columns line up as
    /// long as the list does not change while this runs.
    /// </summary>
    IEnumerator ParseStatsData(DataSnapshot data)
    {
        string alldt = "Total";
        foreach(Item song in RemoteFilesData.instance.songList.Values)
        {
            alldt += ","+song.name;
        }
        alldt += ",createdDate";
        alldt += ",lastDate";
        alldt += ",lang";
        alldt += ",version";
        alldt += ",Diamonds";
        alldt += ",Retry";
        alldt += ",Revive";
        alldt += ",PerfectCount";
        alldt += ",SelectedTheme";
        alldt += "\n";
        // Counts users so the coroutine yields one frame after every 200 rows; with 450 users it
        // pauses after rows 200 and 400.
        int i = 0;
        Debug.Log(data.ChildrenCount);
        foreach (DataSnapshot childSnapshot in data.Children)
        {
            UserEntry usr = new UserEntry(childSnapshot);
            // Total has no leading comma, and each later field adds its comma before the value, so
            // a missing value leaves an empty cell.
            if(usr.scores.ContainsKey("Total"))
            {
                alldt += usr.scores["Total"];
            }
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                string boardId = Util.SongToBoardId(song.path);
                alldt += ",";
                if (usr.scores.ContainsKey(boardId))
                {
                    alldt += usr.scores[boardId];
                }
            }
            alldt += ",";
            if (usr.createdDate != null)
            { 
                alldt += usr.createdDate;
            }
            alldt += ",";
            if (usr.lastDate != null)
            {
                alldt += usr.lastDate;
            }
            alldt += ",";
            if (usr.lang != null)
            {
                alldt += usr.lang;
            }
            alldt += ",";
            if (usr.version != null)
            {
                alldt += usr.version;
            }
            // Without gameData, the row ends after the version column with none of the five game
            // columns.
            if (usr.gameData != null)
            {
                var gamedt = Json.Deserialize(usr.gameData);
                if (gamedt != null)
                {
                    Dictionary<string, object> gameData = (Dictionary<string, object>)gamedt;
                    alldt += ",";
                    if (gameData.ContainsKey("diamonds"))
                    {
                        alldt += gameData["diamonds"].ToString();
                    }
                    alldt += ",";
                    if (gameData.ContainsKey("retry"))
                    {
                        alldt += gameData["retry"].ToString();
                    }
                    alldt += ",";
                    if (gameData.ContainsKey("revive"))
                    {
                        alldt += gameData["revive"].ToString();
                    }
                    alldt += ",";
                    if (gameData.ContainsKey("perfect_count"))
                    {
                        alldt += gameData["perfect_count"].ToString();
                    }
                    alldt += ",";
                    if (gameData.ContainsKey("selected_theme"))
                    {
                        alldt += gameData["selected_theme"].ToString();
                    }
                }
            }
            alldt += "\n";
            i++;
            if (i % 200 == 0)
            {
                Debug.Log(i);
                yield return null;
            }
        }
        // Runs only after every user row has been appended.
        RemoteFilesData.instance.SaveFile(alldt,"stats.csv");
    }
    #region Facebook Authentication
    private void InitializeFacebook()
    {
        FB.Init(OnInitFacebookComplete, OnFacebookHideUnity);
    }
    /// <summary>
    /// Starts a login only when Firebase auth exists and nobody is signed in. The overlay shown
    /// here is hidden on a failed Facebook or Firebase login, or later by CompletedLoadFriend.
    /// </summary>
    public void FacebookLogin()
    {
        if (FirebaseSDK.instance.auth != null && FirebaseSDK.instance.auth.CurrentUser == null)
        {
            var permissions = new List<string>();
            permissions.Add("public_profile");
            permissions.Add("email");
            permissions.Add("user_friends");
            FB.LogInWithReadPermissions(permissions, FacebookLoginHandleResult);
            SceneFader.instance.ShowOverlay();
        }

    }
    /// <summary>
    /// A successful Facebook login passes the token on to Firebase; any other result just removes
    /// the overlay.
    /// </summary>
    protected void FacebookLoginHandleResult(IResult result)
    {
        if (FB.IsLoggedIn)
        {
            var token = AccessToken.CurrentAccessToken;

            FacebookLoginFireBase(token.TokenString);
        }
        else
        {
            SceneFader.instance.HideOverlay();
        }
    }
    /// <summary>
    /// A cached Facebook token at start-up lets AuthStateChanged try to resume the session without
    /// a login prompt.
    /// </summary>
    void OnInitFacebookComplete()
    {
        if (AccessToken.CurrentAccessToken != null)
        {

            AuthStateChanged();
        }
    }

    /// <summary>
    /// Empty callback passed to FB.Init; nothing happens when the game is hidden or shown.
    /// </summary>
    void OnFacebookHideUnity(bool isGameShown)
    {
    }
    /// <summary>
    /// Exchanges the Facebook token for a Firebase credential. This callback acts only on failure,
    /// hiding the overlay; success does nothing here.
    /// </summary>
    void FacebookLoginFireBase(string accessToken)
    {
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);

        FirebaseSDK.instance.auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            if (task.IsCanceled || task.IsFaulted)
            {
                SceneFader.instance.HideOverlay();
                return;
            }
        });
    }
    /// <summary>
    /// Does nothing once user is set, or while either the Firebase user or the Facebook token is
    /// missing. Each successful run builds the entry from the Firebase user and the Facebook user
    /// id.
    /// </summary>
    public void AuthStateChanged()
    {
        if (FirebaseSDK.instance.auth == null)
        {
            FirebaseSDK.instance.SetUpAuthentication();
        }
        if (user == null && FirebaseSDK.instance.auth != null && FirebaseSDK.instance.auth.CurrentUser != null && AccessToken.CurrentAccessToken != null)
        {

            // A bonus_fb_login value of 0 means this device has not finished a first login, and
            // that triggers the server lookup below.
            bool first_time = PlayerPrefs.GetInt("bonus_fb_login", 0) == 0;
            user = new UserEntry(FirebaseSDK.instance.auth.CurrentUser, Facebook.Unity.AccessToken.CurrentAccessToken.UserId);

            if (first_time)
            {
                // Set before the read starts. The failure branch puts it back to 0 and clears
                // user, so a later call can retry the whole first-login path.
                PlayerPrefs.SetInt("bonus_fb_login", 1);
                FirebaseSDK.instance.db.Child("Users").Child(user.auId).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (task == null || task.IsCanceled || task.IsFaulted)
                    {
                        user = null;
                        PlayerPrefs.SetInt("bonus_fb_login", 0);
                        Util.ShowMessage("Can't load the user. Please restart the game!");
                    }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot snapshot = task.Result;
                        if (snapshot != null && snapshot.Value != null)
                        {
                            //already have data on server
                            //Parse the data from server
                            AnalyticHelper.FacebookLogin(LOGIN_TYPE.Existing_User);
                            // The server record replaces the entry built from the Firebase user.
                            // RestoreGameData then overwrites local progress with the server copy,
                            // and no local scores are pushed in this branch.
                            user = new UserEntry(snapshot);
                            user.RestoreGameData();
                            ReloadUI();
                        }
                        else
                        {
                            // A new player's local best scores are uploaded, createdDate is set so
                            // Backup writes it once, and the first-login diamond bonus is granted.
                            // Backup runs at once while UpdateMyScores may still be waiting for
                            // songs.
                            AnalyticHelper.FacebookLogin(LOGIN_TYPE.New_User);
                            StartCoroutine(UpdateMyScores());
                            user.createdDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            user.Backup();
                            TopBar.instance.UpdateDiamond(RemoteCfg.GetInt(RemoteCfg.Key.Diamond_LOGIN_1ST), Income_Type.ACHIEVEMENT);
                        }
                        FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
                    }
                });
            }
            else
            {
                // On later logins local scores are authoritative: they are pushed to the server
                // and friends are loaded, with no restore.
                StartCoroutine(UpdateMyScores());
                FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
            }
            if (onLogged != null)
            {
                onLogged();
            }
        }
    }
    void ReloadUI()
    {
        if (SongList.instance != null)
        {
            SongList.instance.ReloadSongs();
        }
        TopBar.instance.diamiondText.text = CoreData.instance.GetDiamonds().ToString();
    }
    /// <summary>
    /// Waits until the song list has arrived, then rebuilds scores from local best scores of OPEN
    /// songs with a score above 0. Open songs at 120 and 80 plus a locked one give Total 200.
    /// SaveProfiles then uploads the result.
    /// </summary>
    IEnumerator UpdateMyScores()
    {
        while (RemoteFilesData.instance.songList.Count == 0)
        {
            yield return null;
        }
        user.scores = new Dictionary<string, int>();//Clear exist scores
        int totalScore = 0;
        foreach (Item i in RemoteFilesData.instance.songList.Values)
        {
            SONGTYPE type = CoreData.GetSongType(i.path, i.type);

            if (type == SONGTYPE.OPEN)
            {
                int score = CoreData.GetBestScore(i.path);
                if (score > 0)
                {
                    user.scores[Util.SongToBoardId(i.path)] = score;
                    totalScore += score;
                }
            }
        }
        user.scores["Total"] = totalScore;
        user.SaveProfiles();
    }
    /// <summary>
    /// Each friend's Facebook id is looked up under Links, which SaveProfiles writes as fbId to
    /// auth id. Friends without a Links entry are skipped. An empty list or a Graph error completes
    /// the load at once.
    /// </summary>
    void HandleLoadFriends(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error))
        {
            friendList = new List<UserEntry>();
            IDictionary<string, object> results = result.ResultDictionary;
            List<object> friends = (List<object>)results["data"];
            if (friends.Count == 0)
            {
                CompletedLoadFriend();
                return;
            }
            int loaded = 0;
            foreach (var s in friends)
            {
                Dictionary<string, object> friend = (Dictionary<string, object>)s;
                FirebaseSDK.instance.db.Child("Links").Child(friend["id"].ToString()).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    // Every callback, failed or not, bumps the counter, so the last one to return
                    // calls ReloadFriends once. The callbacks run on the main thread, so the
                    // shared counter is not raced.
                    loaded++;
                    if (task == null || task.IsCanceled || task.IsFaulted || task.Result == null) { }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot snapshot = task.Result;

                        if (snapshot != null && snapshot.Value != null)
                        {
                            UserEntry usr = new UserEntry();
                            usr.fbId = snapshot.Key;
                            usr.auId = snapshot.Value.ToString();
                            friendList.Add(usr);
                        }
                    }

                    if (loaded == friends.Count)
                    {
                        ReloadFriends(true);
                    }
                });
            }
        }
        else
        {
            Debug.Log("HandleLoadFriends Error:" + result.Error);
            CompletedLoadFriend();
        }

    }
    /// <summary>
    /// Without force this only runs after a first complete load. Each friend's Users record is
    /// fetched and bound, and the last returning callback completes the load.
    /// </summary>
    public void ReloadFriends(bool force = false)
    {
        if (loadedFriend || force)
        {

            int loaded = 0;
            if (friendList.Count > 0)
            {
                foreach (UserEntry f in friendList)
                {
                    FirebaseSDK.instance.db.Child("Users").Child(f.auId).GetValueAsync().ContinueWithOnMainThread(task =>
                    {
                        loaded++;
                        if (task == null || task.IsCanceled || task.IsFaulted || task.Result == null) { }
                        else if (task.IsCompleted)
                        {
                            DataSnapshot snapshot = task.Result;
                            // A friend whose Users record is missing keeps only fbId and auId,
                            // with no scores.
                            if (snapshot.Value != null)
                            {
                                f.Bind(snapshot);
                            }
                        }
                        if (loaded == friendList.Count)
                        {
                            CompletedLoadFriend();
                        }
                    });
                }
            }
            else
            {
                CompletedLoadFriend();
            }
        }
    }
    /// <summary>
    /// Shared end point for every friend-load path. It clears the login overlay, marks friends as
    /// loaded and notifies subscribers and an open leaderboard.
    /// </summary>
    public void CompletedLoadFriend()
    {
        SceneFader.instance.HideOverlay();
        loadedFriend = true;
        if (onFriendLoaded != null)
        {
            onFriendLoaded();
        }
        if (LeaderBoardUI.instance != null)
        {
            LeaderBoardUI.instance.FriendLoadedTrigger();
        }
    }
    #endregion
    #region Leaderboards
    /// <summary>
    /// The local best score is always saved. The remote write happens only when signed in and the
    /// song is not a local one, and it sends the stored Total alongside.
    /// </summary>
    public void ReportScore(int score, string songID)
    {
        CoreData.SetBestScore(score, songID);

        if (user != null && !RemoteFilesData.instance.IsLocalSong(songID))
        {

            user.SaveScores(Util.SongToBoardId(songID), score, CoreData.GetBestScore("Total"));
        }
    }
    /// <summary>
    /// Collects the player and those friends that have a score on this board, sorts them by score
    /// from high to low, and writes each 1-based position into their ranks. Scores 300, 500 and 100
    /// give ranks 2, 1 and 3. List.Sort is unstable, so tied entries may come back in either order.
    /// </summary>
    public List<UserEntry> GetFriendList(string boardId)
    {
        List<UserEntry> entries = new List<UserEntry>();
        if (user != null && user.scores != null && user.scores.ContainsKey(boardId))
        {
            entries.Add(user);
        }
        for (int i = 0; i < friendList.Count; i++)
        {
            if (friendList[i].scores != null && friendList[i].scores.ContainsKey(boardId))
            {
                entries.Add(friendList[i]);
            }
        }
        entries.Sort(delegate (UserEntry x, UserEntry y)
        {
            return -1 * x.scores[boardId].CompareTo(y.scores[boardId]);
        });
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].ranks[boardId] = i + 1;
        }
        return entries;
    }
    #endregion
    #region Sync Data & Backup
    //Sync function
    void OnApplicationPause(bool pauseStatus)
    {

        if (pauseStatus)
        {
            PlayerPrefs.Save();
            if (user != null)
            {
                user.Backup();
            }
        }

    }
    /// <summary>
    /// Quitting only flushes PlayerPrefs; no server backup is made here.
    /// </summary>
    void OnApplicationQuit()
    {
        PlayerPrefs.Save();
    }

    #endregion

}
/// <summary>
/// One player as stored under Users, used both for the signed-in player and for friends or
/// leaderboard rows.
/// </summary>
public class UserEntry
{
    public string auId;
    public string fbId;
    public string name;
    public string photoUrl;
    public string gameData;
    /// <summary>
    /// Keyed by board id, plus "Total" for the summed score.
    /// </summary>
    public Dictionary<string,int> scores=new Dictionary<string, int>();
    /// <summary>
    /// Filled by GetFriendList or the leaderboard constructor; board ids with no entry count as
    /// unranked.
    /// </summary>
    public Dictionary<string, long> ranks= new Dictionary<string, long>();
    public string createdDate;
    public string lastDate;
    public string lang;
    public string version;
    /// <summary>
    /// Database path "/Users/" plus auId, set by the FirebaseUser constructor and Bind. Every write
    /// method builds its paths from it.
    /// </summary>
    public string profileKey;
    public UserEntry()
    {

    }
    /// <summary>
    /// For a leaderboard child whose key is the auth id and whose value is the score; int.Parse
    /// throws on a non-numeric value.
    /// </summary>
    public UserEntry(DataSnapshot snapshot, string boardid, long rank)
    {
        auId = snapshot.Key;
        ranks[boardid] = rank;
        scores[boardid] = int.Parse(snapshot.Value.ToString());
    }
    /// <summary>
    /// Uses the large Facebook picture and hands it to the leaderboard UI straight away if one is
    /// open.
    /// </summary>
    public UserEntry(Firebase.Auth.FirebaseUser user, string fbId)
    {
        auId = user.UserId;
        this.fbId = fbId;
        name = user.DisplayName;
        profileKey = "/Users/" + auId;
        photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=large";
        if (LeaderBoardUI.instance!=null)
        {
            LeaderBoardUI.instance.SetProfilePhoto(photoUrl);
        }
    }
    public UserEntry(DataSnapshot snapshot)
    {
        Bind(snapshot);
    }
    /// <summary>
    /// Only children present in the snapshot overwrite fields, so existing values survive. Scores
    /// are merged into the current dictionary rather than replacing it, and a score that is not an
    /// int is skipped without error.
    /// </summary>
    public void Bind(DataSnapshot snapshot)
    {
        if(snapshot.Value!=null)
        {
            auId = snapshot.Key;
            profileKey = "/Users/" + auId;
            if (snapshot.Child("fbId").Value != null)
            {
                fbId = snapshot.Child("fbId").Value.ToString();
                photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=normal";
            }
            if (snapshot.Child("name").Value != null)
            {
                name = snapshot.Child("name").Value.ToString();
            }
            if (snapshot.Child("score").Value != null)
            {
                
                Dictionary<string,object> value = (Dictionary<string, object>)snapshot.Child("score").Value;
                foreach (KeyValuePair<string,object> p in value)
                {
                    try
                    {
                        scores[p.Key] = int.Parse(p.Value.ToString());
                    }catch{

                    }            
                }               
            }
            if (snapshot.Child("gameData").Value != null)
            {
                gameData = snapshot.Child("gameData").Value.ToString();
            }
            if (snapshot.Child("lastDate").Value != null)
            {
                lastDate = snapshot.Child("lastDate").Value.ToString();
            }
            if (snapshot.Child("createdDate").Value != null)
            {
                createdDate = snapshot.Child("createdDate").Value.ToString();
            }
            if (snapshot.Child("lang").Value != null)
            {
                lang = snapshot.Child("lang").Value.ToString();
            }
            if (snapshot.Child("version").Value != null)
            {
                version = snapshot.Child("version").Value.ToString();
            }
        }
    }
    /// <summary>
    /// Sends name, fbId, the Links entry from fbId to auId that friends use to find this player,
    /// each score under LeaderBoards, and the full score map, all in one multi-path update. The
    /// score map replaces the stored one, so boards missing locally are dropped from the profile.
    /// The write is not awaited.
    /// </summary>
    public void SaveProfiles()
    {
        if (auId != null)
        {
            Dictionary<string, object> updates = new Dictionary<string, object>();
            updates[profileKey + "/name"] = name;
            if (fbId != null)
            {
                 updates[profileKey + "/fbId"] = fbId;
                updates["/Links/" + fbId] = auId;
            }
            if (scores != null)
            {
                Dictionary<string,object> value = new Dictionary<string, object>();
                foreach(KeyValuePair<string,int> p in scores)
                {
                    value[p.Key] = p.Value;
                    updates["/LeaderBoards/" + p.Key + "/"+ auId] = p.Value;
                }
                updates[profileKey + "/score"] = value;
            }
            FirebaseSDK.instance.db.UpdateChildrenAsync(updates);
        }
    }
    /// <summary>
    /// Removes the profile, the Total entry and one leaderboard entry for each song in the current
    /// song list.
    /// </summary>
    public void Delete()
    {
        if (auId != null)
        {
            FirebaseSDK.instance.db.Child(profileKey).RemoveValueAsync();
            FirebaseSDK.instance.db.Child("/LeaderBoards/Total/" + auId).RemoveValueAsync();
            foreach (Item i in RemoteFilesData.instance.songList.Values)
            {
                FirebaseSDK.instance.db.Child("/LeaderBoards/" + Util.SongToBoardId(i.path) + "/" + auId).RemoveValueAsync();
            }
        }
    }
    /// <summary>
    /// Updates the local dictionary first, then writes board and Total to both the leaderboard and
    /// the profile in one update. It recomputes ranks locally without waiting for the write.
    /// </summary>
    public void SaveScores(string boardId,int score,int total)
    {
        scores[boardId] = score;
        scores["Total"] = total;
        Dictionary<string, object> updates = new Dictionary<string, object>();
        updates["/LeaderBoards/"+boardId + "/" + auId] = score;
        updates["/LeaderBoards/Total/" + auId] = total;
        updates[profileKey + "/score/" + boardId] = score;
        updates[profileKey + "/score/Total"] = total;
        FirebaseSDK.instance.db.UpdateChildrenAsync(updates);

        SetMyRank(boardId);
        SetMyRank("Total");
    }
    /// <summary>
    /// Uploads the prefs snapshot, language, time and app version. createdDate is sent once and
    /// then cleared, so later backups do not overwrite the server's creation date.
    /// </summary>
    public void Backup()
    {
        Dictionary<string, object> updates = new Dictionary<string, object>();
        updates[profileKey + "/gameData"] = GetGameData();
        updates[profileKey + "/lang"] = Configuration.GetLanguageID();
        updates[profileKey + "/lastDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        updates[profileKey + "/version"] = Application.version;
        if (createdDate != null)
        {
            updates[profileKey + "/createdDate"] = createdDate;
            createdDate = null;
        }
        FirebaseSDK.instance.db.UpdateChildrenAsync(updates);
    }
    /// <summary>
    /// Recomputes when the rank is missing or 0. That recomputation ranks only CoreUser's player
    /// and friends, and only on boards where they have a score, so other entries or unscored boards
    /// return 0.
    /// </summary>
    public long GetMyRank(string boardID)
    {
        if(!ranks.ContainsKey(boardID) || ranks[boardID]==0)
        {
            SetMyRank(boardID);
        }
        if(ranks.ContainsKey(boardID))
        {
            return ranks[boardID];
        }
        return 0;
    }
    /// <summary>
    /// Called only for the side effect of GetFriendList writing ranks; the returned list is
    /// discarded.
    /// </summary>
    public void SetMyRank(string boardID)
    {
        CoreUser.instance.GetFriendList(boardID);

    }
    /// <summary>
    /// Missing int prefs read as 0 and missing strings as empty. Per-song keys cover OPEN songs
    /// only, and a song's raw key is stored only when it has no server score, since RestoreGameData
    /// rebuilds that key from scores. Only achievements with RECEIVED status are saved.
    /// </summary>
    string GetGameData()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["noads"] = PlayerPrefs.GetInt("noads");
        data["bonus_fb_login"] = PlayerPrefs.GetInt("bonus_fb_login");
        data["bonus_sharing"] = PlayerPrefs.GetInt("bonus_sharing");
        data["diamonds"] = PlayerPrefs.GetInt("diamonds");
        data["themes"] = PlayerPrefs.GetString("themes");
        data["selected_theme"] = PlayerPrefs.GetInt("selected_theme");
        data["balls"] = PlayerPrefs.GetString("balls");
        data["selected_ball"] = PlayerPrefs.GetInt("selected_ball");
        data["RateLater"] = PlayerPrefs.GetInt("RateLater", 0);
        data["dailygift_number"] = PlayerPrefs.GetInt("dailygift_number");
        data["dailygift_date"] = PlayerPrefs.GetString("dailygift_date");
        data["retry"] = PlayerPrefs.GetInt("retry");
        data["revive"] = PlayerPrefs.GetInt("revive");
        data["istop1"] = PlayerPrefs.GetInt("istop1");
        data["perfect_count"] = PlayerPrefs.GetInt("perfect_count");
        foreach (Item i in RemoteFilesData.instance.songList.Values)
        {
            SONGTYPE type = CoreData.GetSongType(i.path, i.type);

            if (type == SONGTYPE.OPEN)
            {
                data["selected_theme" + i.path] = CoreData.GetSelectedTheme(i.path);
                data["beststars" + i.path] = PlayerPrefs.GetInt("beststars" + i.path);
                if (!scores.ContainsKey(Util.SongToBoardId(i.path)))
                {
                    data[i.path] = PlayerPrefs.GetString(i.path);
                }
            }
        }
        foreach (AchievementObj ach in CoreData.instance.achievementList)
        {
            if (ach.status == AchievementStatus.RECEIVED)
            {
                data[AchievementObj.PRE_STATUS + ach.type.ToString()] = PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + ach.type.ToString(), 0);
            }
        }
        return Facebook.Unity.Utilities.ToJson(data);
    }
    /// <summary>
    /// Order matters. Per-song keys for current songs are cleared, then best scores and OPEN flags
    /// are rebuilt from server scores, then achievement flags are cleared before the JSON is
    /// applied. Nothing runs when gameData is null, and an unparsable blob still triggers the
    /// achievement update and save.
    /// </summary>
    public void RestoreGameData()
    {
        if (gameData != null)
        {
            object gamedt = Json.Deserialize(gameData);
            if (gamedt != null)
            {
                // The opened-song count starts again from 0 before the restore.
                PlayerPrefs.SetInt("opened_song_total", 0);
                if(scores != null)
                {
                    foreach (Item i in RemoteFilesData.instance.songList.Values)
                    {
                        PlayerPrefs.DeleteKey("bestscore" + i.path);
                        PlayerPrefs.DeleteKey("beststars" + i.path);
                        PlayerPrefs.DeleteKey(i.path);
                    }
                    foreach (KeyValuePair<string, int> p in scores)
                    {
                        PlayerPrefs.SetInt("bestscore" + Util.BoardToSongId(p.Key), p.Value);
                        PlayerPrefs.SetString(Util.BoardToSongId(p.Key), SONGTYPE.OPEN.ToString());
                    }
                }

                foreach (AchievementObj ach in CoreData.instance.achievementList)
                {
                    PlayerPrefs.DeleteKey(AchievementObj.PRE_STATUS + ach.type.ToString());
                }
                Dictionary<string, object> data = (Dictionary<string, object>)gamedt;
                foreach (KeyValuePair<string, object> p in data)
                {

                    switch (p.Key)
                    {

                        // Diamonds go through CoreData rather than a direct pref write.
                        case "diamonds":
                            int result = 0;
                            if (int.TryParse(p.Value.ToString(), out result))
                            {
                                CoreData.instance.SetDiamonds(result);
                            }
                            break;
                        case "noads":
                        case "bonus_fb_login":
                        case "bonus_sharing":
                        case "selected_theme":
                        case "selected_ball":
                        case "dailygift_number":
                        case "RateLater":
                        case "retry":
                        case "revive":
                        case "istop1":
                        case "perfect_count":
                            DataUpdate_Int(p);
                            break;
                        // Key patterns handle the per-song and per-achievement ints, such as
                        // "beststars" or "selected_theme" followed by a song path. Any other key
                        // is restored as a string, including a song's raw key.
                        default:

                            if (p.Key.Contains("beststars")
                                    || p.Key.Contains("bestscore")
                                    || p.Key.Contains(AchievementObj.PRE_STATUS)
                                    || p.Key.Contains("selected_theme"))
                            {
                                DataUpdate_Int(p);
                            }
                            else
                            {
                                PlayerPrefs.SetString(p.Key, p.Value.ToString());
                            }
                            break;

                    }
                }
            }
            CoreData.instance.UpdateAchievement();
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// A value whose text is not a whole number in int range, such as 2.5, leaves the existing pref
    /// unchanged.
    /// </summary>
    private void DataUpdate_Int(KeyValuePair<string, object> pair)
    {
        int result = 0;
        if (int.TryParse(pair.Value.ToString(), out result))
        {
            PlayerPrefs.SetInt(pair.Key, result);
        }
    }
}
