/// <summary>
/// Declares the shared enums that screens, ad code and analytics pass between them. SONGTYPE values
/// are saved in PlayerPrefs by name and read back with Enum.Parse, so renaming a SONGTYPE member
/// changes how saved songs read. VIDEOREWARD says which reward a finished rewarded video grants.
/// SONG_PLAY_COST and Income_Type tag how a play was paid for and where diamonds came from.
/// </summary>
public enum GameStatus
{
    Start,
    LIVE,
    DIE,
    P_DIE
}

public enum GAME_PLAY
{
    NORMAL,
    GRID2,
    GRID3
}

public enum SONGTYPE
{
    /// <summary>
    /// Stored by name under each song path; CoreData treats only OPEN as unlocked.
    /// </summary>
    OPEN,
    LOCK,
    VIDEO,
    PUSH
}

public enum VIDEOREWARD
{
    SKIPABLE_ENDGAME,
    CONTINUE,
    GETDIAMOND,
    LUCKY_SPIN,
    UNLOCKBALL,
    UNLOCKSONG,
    UNLOCKTHEME,
    UPLOADSONG,
    X2DIAMOND
}

public enum LOCATION_NAME
{
    NONE,
    ACHIEVEMENT_POPUP,
    ADS_PURCHASE,
    CREDIT,
    DAILY_GIFT,
    EXIT_POPUP,
    FREE_GIFT,
    HOME,
    LANGUAGE_SELECTION,
    LEADERBOARD,
    LUCKY_SPIN,
    NEED_DIAMONDS,
    POPUP_CLOSE,
    RATE_US,
    SELECT_LOCALSONG,
    SHOP,
    SONG_DETAILS,
    TIPS,
    UNLOCK_PUSH_SONG,
    X2Diamond
}

public enum FIRE_EVENT
{
    Button_Rate_Us,
    Change_Ball,
    Change_Language,
    Change_Theme,
    Facebook_Login,
    Facebook_Share,
    Friend_Rank_View,
    Global_Rank_View,
    Home_BallPack_Click,
    LocalSong_Add,
    LocalSong_Remove,
    Notifications_Click,
    PreviewSong,
    Twitter_Share,
    VideoNoneSkipable_LoadFailed,
    VideoNoneSkipable_Loaded,
    Video_Gift_Click
}

public enum Click_Impression
{
    impression,
    click,
    finish
}

public enum SONG_STATUS
{
    song_start,
    song_retry,
    song_revival
}

public enum SONG_PLAY_COST
{
    None,
    RewardVideo,
    Diamond
}

public enum Buy_Type
{
    SONG,
    BALL,
    THEME
}

public enum Income_Type
{
    NONE,
    ACHIEVEMENT,
    DAILY_GIFT,
    HOURLY_GIFT,
    IAP,
    LUCKY_SPIN,
    VIDEO,
    VIDEO_X2,
    GAMEPLAY
}

public enum LOGIN_TYPE
{
    New_User,
    Existing_User
}

public enum FREEVIDEO_TYPE
{
    HOURLY,
    BALL,
    SONG,
    THEME
}

public enum FILE_DATA_STATUS
{
    NONE,
    READY,
    NEED_UPDATE,
    ERROR
}

public enum AchievementType
{
    NONE,
    LOGIN_1ST,
    FB_SHARE,
    TWITTER_SHARE,
    SCORE_100,
    SCORE_250,
    SCORE_500,
    SCORE_1000,
    STARS_1,
    STARS_10,
    STARS_ALL,
    UNLOCK_SONG_5,
    UNLOCK_SONG_10,
    UNLOCK_SONG_ALL,
    UNLOCK_BALL_5,
    UNLOCK_BALL_10,
    UNLOCK_BALL_ALL,
    UNLOCK_THEME_2,
    UNLOCK_THEME_ALL,
    RETRY_50,
    RETRY_100,
    REVIVE_20,
    REVIVE_50,
    HIGHEST_SCORE,
    PERFECT_10
}

public enum AchievementStatus
{
    INIT,
    LOCK,
    UNLOCK,
    RECEIVED
}

public enum PopUpAnimate
{
    NONE,
    TOP,
    AUTO
}
