// Home scene builder: the song, ball and theme lists, the buttons to every screen and popup, and the achievements and leaderboard panels.
using UnityEngine;
using UnityEngine.UI;
using static Build;

static partial class Scenes
{
    /// <summary>
    /// HomeManager and LeaderBoardUI sit on the canvas itself, and each builder below fills their
    /// fields with the objects it creates.
    /// </summary>
    static void Home()
    {
        GameObject canvas = UI("Canvas");
        HomeManager manager = canvas.AddComponent<HomeManager>();
        LeaderBoardUI leaderBoardUI = canvas.AddComponent<LeaderBoardUI>();
        manager.groundMusic = Obj("GroundMusic", canvas.transform).AddComponent<GroundMusic>();
        TopBar(canvas.transform, false);

        // The achievements and leaderboard panels are made later as siblings of Home under the
        // canvas, not inside it, so they come after Home in sibling order and Unity UI draws them
        // over it.
        manager.home = UI("Home", canvas.transform);
        Transform home = manager.home.transform;
        SongListPanel(home);
        manager.ballList = BallListPanel(home);
        ThemeListPanel(home);

        Localized("Text", PopupBtn("Shop", home, "Shop").transform, "SHOP");
        // The handler is attached as a method group at runtime rather than as a named persistent
        // call.
        Localized("Text", Btn("FreeVideo", home, null, null).Also(b => b.onClick.AddListener(FreeVideo.ShowPopUp)).transform, "FREE_GIFTS");
        Localized("Text", PopupBtn("DailyGift", home, "DailyGift").transform, "DAILY_GIFT");
        Localized("Text", PopupBtn("Language", home, "LanguageSelection").transform, "LANGUAGE");
        Localized("Text", PopupBtn("Credit", home, "Credit").transform, "CREDITS");
        // The handler configures the popup right after Util.ShowPopUp returns it, by reaching its
        // Tips component and passing 1 to SetStyle.
        Localized("Text", Btn("Tips", home, null, null).Also(b => b.onClick.AddListener(() => Util.ShowPopUp("Tips").GetComponent<Tips>().SetStyle(1))).transform, "TIPS");
        Localized("Text", PopupBtn("NoAds", home, "AdsPurchase").transform, "REMOVE_ADS");
        Localized("Text", PopupBtn("Exit", home, "ExitPopUp").transform, "EXIT");
        // The button is made unwired first because its VideoDiamondBtn component has to exist
        // before it can be the target of the persistent call added on the next line.
        manager.videoDiamondBtn = Btn("VideoDiamond", home, null, null).gameObject;
        manager.videoDiamondBtn.GetComponent<Button>().onClick.AddPersistentListener(manager.videoDiamondBtn.AddComponent<VideoDiamondBtn>(), "Video_Click");
        Localized("Text", manager.videoDiamondBtn.transform, "WATCH_A_VIDEO");

        // The persistent call passes the string "Total" to LeaderBoardUI.Show.
        Button board = Btn("LeaderBoard", home, leaderBoardUI, "Show", "Total");
        Localized("Text", board.transform, "LEADERBOARD");
        // The avatar and rank shown on the home screen are children of the leaderboard button
        // itself.
        leaderBoardUI.avatarImage = Img("Avatar", board.transform);
        leaderBoardUI.rankText = Label("Rank", board.transform);
        Button achievements = Btn("Achievements", home, manager, "ShowAchievements");
        Localized("Text", achievements.transform, "ACHIEVEMENTS");
        manager.badgeText = Label("Badge", achievements.transform);
        // Only the inner Text of the music and sound buttons is kept, so the manager can change
        // their captions.
        manager.musicText = Label("Text", Btn("Music", home, manager, "Music_Click").transform);
        manager.soundText = Label("Text", Btn("Sound", home, manager, "Sound_Click").transform);

        manager.achievements = AchievementsPanel(canvas.transform);
        // leaderBoardUI.board has to be set before the next line reads its gameObject for the
        // manager.
        leaderBoardUI.board = LeaderBoardPanel(canvas.transform, manager);
        manager.leaderBoard = leaderBoardUI.board.gameObject;
        // Made last, the fader is the canvas's last child and so draws over every other element.
        Fader(canvas.transform);
    }

    // The songs in a scroll view, cloned from the inactive Song item, and the add-song buttons (free the first time, then by video or diamonds).
    static void SongListPanel(Transform home)
    {
        SongList list = UI("SongList", home).AddComponent<SongList>();
        // The cast holds because UI always adds a RectTransform.
        list.container = (RectTransform)UI("Content", UI("ScrollView", list.transform).transform).transform;
        // The Song template is made inactive inside the container, so it has every child (labels,
        // stars, buttons) that a clone needs.
        GameObject item = UI("Song", list.container, false);
        Label("Name", item.transform);
        Label("Best", item.transform);
        Transform stars = UI("Stars", item.transform).transform;
        // Three star labels named Star0 to Star2, each with the text "*".
        for (int i = 0; i < 3; i++) Label("Star" + i, stars, "*");
        // These item buttons have no target, so any click handling has to be added at runtime.
        Label("Text", Btn("Play", item.transform, null, null).transform);
        Localized("Text", Btn("Preview", item.transform, null, null).transform, "PREVIEW");
        Localized("Text", Btn("Details", item.transform, null, null).transform, "DETAILS");
        Localized("Text", Btn("Board", item.transform, null, null).transform, "LEADERBOARD");
        list.item = item;

        Transform addSong = UI("AddSong", list.transform).transform;
        Localized("Title", addSong, "ADD_SONG");
        list.addSongFree = Localized("Free", addSong, "FREE").gameObject;
        // The Video and Diamonds buttons call the same handler and differ only in the number they
        // pass, 2 or 3.
        Localized("Text", Btn("Video", addSong, list, "AddSong_Click", 2).transform, "WATCH_A_VIDEO");
        list.addSongPrice = Label("Text", Btn("Diamonds", addSong, list, "AddSong_Click", 3).transform);
    }

    // Ball i is child i of Balls, cloned from the inactive Ball item whose first child shows the ball.
    static BallList BallListPanel(Transform home)
    {
        BallList list = UI("BallList", home).AddComponent<BallList>();
        list.ballContainer = UI("Balls", list.transform);
        // The template is parented to the list, not to Balls, so it never counts among Balls'
        // children and child i stays ball i.
        Button item = Btn("Ball", list.transform, null, null);
        Img("Image", item.transform);
        Label("State", item.transform);
        // It is deactivated only after its children are added, so clones carry the Image and State
        // children.
        item.gameObject.SetActive(false);
        list.item = item.gameObject;
        return list;
    }

    static void ThemeListPanel(Transform home)
    {
        ThemeList list = UI("ThemeList", home).AddComponent<ThemeList>();
        list.themeContainer = UI("Themes", list.transform);
        // As with balls, the template sits outside Themes so that only the cloned themes are
        // Themes' children.
        Button item = Btn("Theme", list.transform, null, null);
        Label("Name", item.transform);
        Label("State", item.transform);
        item.gameObject.SetActive(false);
        list.item = item.gameObject;
    }

    static GameObject AchievementsPanel(Transform canvas)
    {
        // The panel starts inactive and its item template is inactive inside the scroll content.
        Achievements panel = UI("Achievements", canvas, false).AddComponent<Achievements>();
        Localized("Title", panel.transform, "ACHIEVEMENTS");
        panel.container = (RectTransform)UI("Content", UI("ScrollView", panel.transform).transform).transform;
        AchievementItem item = UI("Item", panel.container, false).AddComponent<AchievementItem>();
        item.icon = Img("Icon", item.transform);
        item.titleText = Label("Title", item.transform);
        item.subText = Label("Sub", item.transform);
        item.diamondText = Label("Text", UI("Diamond", item.transform).transform);
        item.progressIcon = Img("Progress", item.transform);
        item.progressText = Label("Text", item.progressIcon.transform);
        // Status and Claim both call Claim, and statusIcon keeps the Image that Btn added to the
        // Status button.
        item.statusIcon = Btn("Status", item.transform, item, "Claim").GetComponent<Image>();
        item.claimBtn = Btn("Claim", item.transform, item, "Claim").gameObject;
        item.diamondClaimText = Label("Text", item.claimBtn.transform);
        panel.item = item.gameObject;
        Localized("Text", Btn("Close", panel.transform, panel, "Close").transform, "CLOSE");
        return panel.gameObject;
    }

    // The friends and global boards (each tab's marker inside its button), my own row, and the login button while signed out.
    static BoardManager LeaderBoardPanel(Transform canvas, HomeManager manager)
    {
        BoardManager board = UI("LeaderBoard", canvas, false).AddComponent<BoardManager>();
        // Every sprite field gets its own blank sprite, named after the field it fills.
        board.bgMe = Blank("BgMe");
        board.bgDefault = Blank("BgDefault");
        board.avatarDefault = Blank("AvatarDefault");
        board.rankBgDefault = Blank("RankBgDefault");
        board.total_rank1 = Blank("TotalRank1");
        board.total_rank2 = Blank("TotalRank2");
        board.total_rank3 = Blank("TotalRank3");
        board.song_rank1 = Blank("SongRank1");
        board.song_rank2 = Blank("SongRank2");
        board.song_rank3 = Blank("SongRank3");
        board.titleText = Label("Title", board.transform);

        Button friends = Btn("Friends", board.transform, board, "ShowFriendsBoard");
        board.tab1Text = Localized("Text", friends.transform, "FRIENDS");
        // Each tab's Active marker is a child of that tab's button.
        board.friendButton = UI("Active", friends.transform);
        Button global = Btn("Global", board.transform, board, "ShowGlobalBoard");
        board.tab2Text = Localized("Text", global.transform, "GLOBAL");
        board.globalButton = UI("Active", global.transform);

        board.container = (RectTransform)UI("Content", UI("ScrollView", board.transform).transform).transform;
        // The row template lives in the scroll content and is hidden, while the Me row sits
        // directly on the board outside the scroll view and stays visible.
        board.boardItem = BoardRow("Item", board.container);
        board.boardItem.gameObject.SetActive(false);
        board.boardItemMe = BoardRow("Me", board.transform);
        // The Loading label exists but starts hidden.
        board.loading = Localized("Loading", board.transform, "LOADING").gameObject;
        board.loading.SetActive(false);
        board.facebookLogin = Btn("FacebookLogin", board.transform, board, "FacebookLogin_Click").gameObject;
        Localized("Text", board.facebookLogin.transform, "LOGIN_1ST");

        Button close = Btn("Close", board.transform, board, "Close");
        // A second persistent call on the same button, so one click runs board.Close and then
        // manager.ShowHome in the order they were added.
        close.onClick.AddPersistentListener(manager, "ShowHome");
        Localized("Text", close.transform, "CLOSE");
        return board;
    }

    static BoardItem BoardRow(string name, Transform parent)
    {
        BoardItem row = UI(name, parent).AddComponent<BoardItem>();
        row.bg = row.gameObject.AddComponent<Image>();
        row.avatarImage = Img("Avatar", row.transform);
        row.rankBg = Img("RankBg", row.transform);
        row.rankText = Label("Rank", row.rankBg.transform);
        row.nameText = Label("Name", row.transform);
        row.scoreText = Label("Score", row.transform);
        return row;
    }

    // missing art: a blank placeholder, named for what it stands for
    static Sprite Blank(string name)
    {
        // The rect covers the whole 4x4 texture, and the pivot Vector2.zero is its bottom-left
        // corner.
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
