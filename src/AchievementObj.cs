/*
 * Holds one achievement's definition and progress and works out whether its goal is reached.
 * UpdateStatus reads the status saved in PlayerPrefs under PRE_STATUS plus the type name. It
 * recomputes progress from game data when that status is INIT or the caller forces it, then saves
 * the result through SetStatus, which also refreshes the home badge. CheckTypes is the entry point
 * after gameplay events: it re-evaluates locked achievements of the given types and opens the
 * reward popup. The reward amount comes from remote config in UpdateDiamondFromRemote.
 */
using UnityEngine;

[System.Serializable]
public class AchievementObj {
    public AchievementType type;
    public Sprite icon;

    /// <summary>
    /// Reward in diamonds, filled by UpdateDiamondFromRemote rather than the inspector.
    /// </summary>
    [HideInInspector]
    public int diamond;
    [HideInInspector]
    public AchievementStatus status;
    /// <summary>
    /// Target count or score; for the stars, song, ball and theme kinds, 0 means all of them and is
    /// replaced by the total in UpdateStatus.
    /// </summary>
    public int value;
    [HideInInspector]
    public int current;

    /// <summary>
    /// Linear search of the shared achievement list; returns null when no entry has the type.
    /// </summary>
    public static AchievementObj GetByType(AchievementType stype) {
        for (int i = 0; i < CoreData.instance.achievementList.Count; i++) {
            if (CoreData.instance.achievementList[i].type == stype) {
                return CoreData.instance.achievementList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Each type must have an entry, because the result of GetByType is used without a null check.
    /// Only LOCK entries are re-evaluated, and a popup opens only when none is showing, so further
    /// unlocks in the same call stay UNLOCK for claiming from the list.
    /// </summary>
    public static void CheckTypes(AchievementType[] types) {
        for (int i = types.Length - 1; i >= 0; i--) {
            var item = GetByType(types[i]);
            if (item.status == AchievementStatus.LOCK) {
                item.UpdateStatus(true);
                if (item.status == AchievementStatus.UNLOCK) {
					if(AchievementPopUp.instance == null) {
						var obj = Util.ShowPopUp("AchievementPopUp");
						AchievementPopUp.instance = obj.GetComponent<AchievementPopUp>();
						AchievementPopUp.instance.SetObj(item);
					}
                }
				else if(item.isNewChallenge() && item.status == AchievementStatus.RECEIVED)
                {
                    Util.ShowPopUp("Challenge");
                }
            }
        }
    }

    /// <summary>
    /// A new challenge is a 5- or 10-song unlock achievement whose target equals the remote
    /// Unlock_NewChallenge count.
    /// </summary>
    public bool isNewChallenge()
    {
        return ((type == AchievementType.UNLOCK_SONG_5
             || type == AchievementType.UNLOCK_SONG_10)
                 && value == RemoteCfg.GetInt(RemoteCfg.Key.Unlock_NewChallenge));
    }

    /// <summary>
    /// Recomputes only from INIT, or from any status when forced, and never once RECEIVED, so a
    /// claimed reward is not paid twice. Each counting branch sets current to value on success.
    /// </summary>
    public void UpdateStatus(bool forceChange = false) {
        var st = (AchievementStatus)PlayerPrefs.GetInt(PRE_STATUS + type.ToString(), (int)(AchievementStatus.INIT));
        if (st == AchievementStatus.INIT || forceChange) {
            if (st != AchievementStatus.RECEIVED) {
                switch (type) {
                    case AchievementType.LOGIN_1ST:
                        // The first-login achievement counts as received as soon as the
                        // bonus_fb_login flag is 1.
                        if (PlayerPrefs.GetInt("bonus_fb_login") == 1) {
                            st = AchievementStatus.RECEIVED;
                            current = 1;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.SCORE_100:
                    case AchievementType.SCORE_250:
                    case AchievementType.SCORE_500:
                    case AchievementType.SCORE_1000:
                        // IsReachScore sets current to the best score found; on success it is
                        // replaced by the target so the row shows full progress.
                        if (IsReachScore(value, out current)) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.STARS_1:
                    case AchievementType.STARS_10:
                    case AchievementType.STARS_ALL:
                        if (value == 0) {
							value = RemoteFilesData.instance.songList.Count;
                        }
                        if (IsReachStars(value, out current)) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.UNLOCK_SONG_5:
                    case AchievementType.UNLOCK_SONG_10:
                    case AchievementType.UNLOCK_SONG_ALL:
                        if (value == 0) {
							value = RemoteFilesData.instance.songList.Count;
                        }
                        if (IsReachUnlocks(value, out current)) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.UNLOCK_BALL_5:
                    case AchievementType.UNLOCK_BALL_10:
                    case AchievementType.UNLOCK_BALL_ALL:
                        if (value == 0) {
                            value = CoreData.instance.ballGradient.Length;
                        }
                        if (IsReachBalls(value, out current)) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.UNLOCK_THEME_2:
                    case AchievementType.UNLOCK_THEME_ALL:
                        if (value == 0) {
                            value = ThemeList.THEME_COUNT;
                        }
                        if (IsReachThemes(value, out current)) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.RETRY_50:
                    case AchievementType.RETRY_100:
                        // Counter kinds read a PlayerPrefs counter directly; e.g. 37 retries
                        // against a target of 50 stay LOCK showing 37/50.
                        current = PlayerPrefs.GetInt("retry", 0);
                        if (current >= value) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.REVIVE_20:
                    case AchievementType.REVIVE_50:
                        current = PlayerPrefs.GetInt("revive", 0);
                        if (current >= value) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.HIGHEST_SCORE:
                        current = PlayerPrefs.GetInt("istop1", 0);
                        if (current >= value) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    case AchievementType.PERFECT_10:
                        current = PlayerPrefs.GetInt("perfect_count", 0);
                        if (current >= value) {
                            current = value;
                            st = AchievementStatus.UNLOCK;
                        } else {
                            st = AchievementStatus.LOCK;
                        }
                        break;
                    default:
                        st = AchievementStatus.LOCK;
                        break;
                }
            }
        }

        // New challenges carry no claimable reward, so reaching one goes straight to RECEIVED.
        if(isNewChallenge() && st == AchievementStatus.UNLOCK)
        {
            st = AchievementStatus.RECEIVED;
        }

        SetStatus(st);
    }

    /// <summary>
    /// Persists the status at once, so the saved value is what UpdateStatus reads next time.
    /// </summary>
    public void SetStatus(AchievementStatus status) {
        this.status = status;
        PlayerPrefs.SetInt(PRE_STATUS + type.ToString(), (int)(status));
        if (HomeManager.instance != null)
        {
            HomeManager.instance.UpdateBadgeCount();
        }
    }

    public void SetType(AchievementType type) {
        this.type = type;
    }

	/// <summary>
	/// Stops at the first song whose best score meets the target; otherwise current ends as the
	/// highest best score over all songs.
	/// </summary>
	private bool IsReachScore(int score, out int current)
	{
		current = 0;
		foreach (var pair in RemoteFilesData.instance.songList)
		{
			int s = CoreData.GetBestScore(pair.Value.path);
			if (s >= score)
			{
				return true;
			}
			if (s > current)
			{
				current = s;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts songs with a best of at least 3 stars and returns as soon as the count equals the
	/// target; a target of 0 never matches, because the check follows an increment.
	/// </summary>
	private bool IsReachStars(int count, out int current)
	{
		current = 0;
		foreach (var pair in RemoteFilesData.instance.songList)
		{
			var s = CoreData.GetBestStars(pair.Value.path);
			if (s >= 3)
			{
				current++;
				if (count == current)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Counts songs whose type is OPEN, stopping when the count equals the target.
	/// </summary>
	private bool IsReachUnlocks(int count, out int current)
	{
		current = 0;
		foreach (var pair in RemoteFilesData.instance.songList)
		{
			var item = pair.Value;
			if (CoreData.GetSongType(item.path, item.type) == SONGTYPE.OPEN)
			{
				current++;
				if (count == current)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same counting rule over ball indexes, using CoreData.IsOpenBall.
	/// </summary>
	private bool IsReachBalls(int count, out int current) {
        current = 0;
        for (int i = 0; i < CoreData.instance.ballGradient.Length; i ++) {
            if (CoreData.IsOpenBall(i)) {
                current++;
                if (count == current) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same counting rule over theme indexes 0 to THEME_COUNT - 1.
    /// </summary>
    private bool IsReachThemes(int count, out int current) {
        current = 0;
        for (int i = 0; i < ThemeList.THEME_COUNT; i++) {
            if (CoreData.IsOpenTheme(i)) {
                current++;
                if (count == current) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks up the RemoteCfg.Key named Diamond_ plus the type name, e.g. Diamond_SCORE_100; if no
    /// such key exists, Enum.Parse throws and the reward falls back to 10.
    /// </summary>
    public void UpdateDiamondFromRemote()
    {
        try
        {
            RemoteCfg.Key key = (RemoteCfg.Key)System.Enum.Parse(typeof(RemoteCfg.Key), "Diamond_" + type.ToString());
            diamond = RemoteCfg.GetInt(key);
        }
        catch (System.Exception)
        {
            Debug.LogError("Invalid: " + "Diamond_" + type.ToString());
            diamond = 10;
        }
    }

    /// <summary>
    /// Prefix of the PlayerPrefs keys that hold each type's status.
    /// </summary>
    public static string PRE_STATUS = "achie_";
}
