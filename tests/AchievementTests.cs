/*
 * Drives the game through Harness commands and PlayerPrefs, and checks the achievement system. It
 * covers the sorted list on the achievements screen, claim buttons that pay diamonds once, and the
 * popups raised in play or when songs are unlocked. It also checks statuses kept across a restart
 * and how UpdateStatus measures each goal. Most tests start from Home, which can seed PlayerPrefs
 * through the Harness.Home callback and then closes the daily gift window. Screen checks match
 * lines of the Harness "screen" dump, where list rows are addressed as Item(Clone)[index].
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        const string Items = "Canvas/Achievements/ScrollView/Content/Item(Clone)";

        static void Home(Action prefs = null)
        {
            Harness.Home(d => prefs?.Invoke());
            Harness.Do("click Canvas/DailyGift(Clone)/Window/Buttons/Close");
        }

        static AchievementObj Get(AchievementType type)
        {
            return AchievementObj.GetByType(type);
        }

        [Fact]
        public void ScreenListsSortedGoalsClaimsAndShares()
        {
            Home(() => PlayerPrefs.SetInt("retry", 7));
            Harness.Do("click Canvas/Home/Achievements");
            Harness.Do("frames 2");
            var list = CoreData.instance.achievementList;
            // The list holds one entry fewer than there are AchievementType values.
            Assert.Equal(Enum.GetValues(typeof(AchievementType)).Length - 1, list.Count);
            // Each neighbouring pair must be ordered by status first, then by type when statuses
            // tie.
            for (int i = 1; i < list.Count; i++)
                Assert.True(list[i - 1].status < list[i].status || list[i - 1].status == list[i].status && list[i - 1].type < list[i].type);
            // With retry seeded to 7, the RETRY_50 row shows 7/50 and a reward of 20 diamonds.
            int retry = list.IndexOf(Get(AchievementType.RETRY_50));
            string screen = Harness.Do("screen");
            Assert.Contains(Items + "[" + retry + "]/Progress/Text: 7/50", screen);
            Assert.Contains(Items + "[" + retry + "]/Diamond/Text: 20", screen);
            Assert.Contains(Items + "[23]/Title: Unlock 2 themes", screen);
            Assert.Contains(Items + "[1]/Sub: Daily quest", screen);

            // Claiming row 23, the two-theme goal, brings the balance to 35 and marks it RECEIVED;
            // a later click on its Status pays nothing more.
            Harness.Do("click " + Items + "[23]/Claim");
            Assert.Equal(35, CoreData.instance.GetDiamonds());
            Assert.Equal(AchievementStatus.RECEIVED, Get(AchievementType.UNLOCK_THEME_2).status);
            Harness.Do("click " + Items + "[23]/Status");
            Assert.Equal(35, CoreData.instance.GetDiamonds());

            // The daily quest in row 1 pays 10 more, 35 to 45, after a frame; its Sub line then
            // starts with 23 or 24, and a second click pays nothing.
            Harness.Do("click " + Items + "[1]/Status");
            Harness.Do("frames 1");
            Assert.Equal(45, CoreData.instance.GetDiamonds());
            Assert.Matches(@"Item\(Clone\)\[1\]/Sub: 2[34] : ", Harness.Do("screen"));
            Harness.Do("click " + Items + "[1]/Status");
            Assert.Equal(45, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void GoalReachedInPlayOpensThePopupOnceAndItsClaimPays()
        {
            Home();
            // With retry already at 50, ending one run raises the Retry 50 popup.
            PlayerPrefs.SetInt("retry", 50);
            Harness.PlaySong0UntilTheRunEnds();
            Assert.Contains("Canvas/AchievementPopUp(Clone)/Window/Name: Retry 50 times", Harness.Do("screen"));
            Harness.Do("click Canvas/AchievementPopUp(Clone)/Window/Claim");
            Harness.Do("wait 1");
            Assert.Equal(35, CoreData.instance.GetDiamonds());
            Assert.Equal(AchievementStatus.RECEIVED, Get(AchievementType.RETRY_50).status);

            // A replay and a press at screen point (360, 600) lead to a second game over, and the
            // popup must not come back for the claimed goal.
            Harness.Do("click Canvas/GameOver/Replay");
            Harness.Do("down 360 600");
            Harness.Until(() => UIController.ui.gameover.activeSelf);
            Assert.Null(Program.Find("Canvas/AchievementPopUp(Clone)"));
        }

        [Fact]
        public void UnlockingTheChallengeSongCountOpensTheChallengePopup()
        {
            Home(() =>
            {
                PlayerPrefs.SetInt("diamonds", 100);
                foreach (string song in new[] { "Song2.mp3", "Song3.mp3", "Song4.mp3" }) PlayerPrefs.SetString(song, "OPEN");
            });
            // With songs 2 to 4 opened and 100 diamonds, no new challenge is pending until Song4's
            // Play is clicked, which opens the challenge popup and leaves UNLOCK_SONG_5 RECEIVED.
            Assert.False(CoreData.CheckNewChallenge());
            Harness.Do("click Canvas/Home/SongList/ScrollView/Content/Song4/Play");
            Assert.NotNull(Program.Find("Canvas/Challenge(Clone)"));
            Assert.True(CoreData.CheckNewChallenge());
            Assert.Equal(AchievementStatus.RECEIVED, Get(AchievementType.UNLOCK_SONG_5).status);
        }

        [Fact]
        public void StatusesAndProgressSurviveARestart()
        {
            Home();
            Get(AchievementType.UNLOCK_THEME_2).SetStatus(AchievementStatus.RECEIVED);
            // With retry at 60 before the restart, RETRY_50 reloads as UNLOCK with current capped
            // at 50, while RETRY_100 stays LOCK with current 60.
            PlayerPrefs.SetInt("retry", 60);
            Harness.Restart();
            Assert.Equal(AchievementStatus.RECEIVED, Get(AchievementType.UNLOCK_THEME_2).status);
            Assert.Equal(AchievementStatus.UNLOCK, Get(AchievementType.RETRY_50).status);
            Assert.Equal(50, Get(AchievementType.RETRY_50).current);
            Assert.Equal(AchievementStatus.LOCK, Get(AchievementType.RETRY_100).status);
            Assert.Equal(60, Get(AchievementType.RETRY_100).current);
        }

        /// <summary>
        /// Each row pairs a goal with the pref it reads; for example, a best of 3 stars on Song3
        /// counts as 1 for STARS_1 and 2 stars as 0, and four themes leave UNLOCK_THEME_ALL locked.
        /// </summary>
        [Theory]
        [InlineData(AchievementType.SCORE_250, "bestscoreSong3.mp3", "250", AchievementStatus.UNLOCK, 250)]
        [InlineData(AchievementType.SCORE_250, "bestscoreSong3.mp3", "249", AchievementStatus.LOCK, 249)]
        [InlineData(AchievementType.STARS_1, "beststarsSong3.mp3", "3", AchievementStatus.UNLOCK, 1)]
        [InlineData(AchievementType.STARS_1, "beststarsSong3.mp3", "2", AchievementStatus.LOCK, 0)]
        [InlineData(AchievementType.UNLOCK_SONG_10, "Song3.mp3", "OPEN", AchievementStatus.LOCK, 2)]
        [InlineData(AchievementType.UNLOCK_BALL_5, "balls", "0,2,4,6,8", AchievementStatus.UNLOCK, 5)]
        [InlineData(AchievementType.UNLOCK_THEME_ALL, "themes", "0,1,2,3", AchievementStatus.LOCK, 4)]
        [InlineData(AchievementType.RETRY_100, "retry", "99", AchievementStatus.LOCK, 99)]
        [InlineData(AchievementType.REVIVE_20, "revive", "20", AchievementStatus.UNLOCK, 20)]
        [InlineData(AchievementType.HIGHEST_SCORE, "istop1", "1", AchievementStatus.UNLOCK, 1)]
        [InlineData(AchievementType.PERFECT_10, "perfect_count", "9", AchievementStatus.LOCK, 9)]
        public void UpdateStatusMeasuresEachGoal(AchievementType type, string key, string value, AchievementStatus status, int current)
        {
            Home();
            int number;
            // Values that parse as an int go through SetInt, others such as "0,2,4,6,8" or "OPEN"
            // through SetString.
            if (int.TryParse(value, out number)) PlayerPrefs.SetInt(key, number);
            else PlayerPrefs.SetString(key, value);
            AchievementObj obj = Get(type);
            obj.UpdateStatus(true);
            Assert.Equal(status, obj.status);
            Assert.Equal(current, obj.current);
            // The status must also be stored as an int under achie_ followed by the enum name.
            Assert.Equal((int)status, PlayerPrefs.GetInt("achie_" + type));
        }

        [Fact]
        public void ZeroGoalMeansAllAndOnlyTheChallengeGoalIsTheNewChallenge()
        {
            Home();
            // Goals that mean all report their full count as value: 5 for stars and themes, 12 for
            // balls.
            Assert.Equal(5, Get(AchievementType.STARS_ALL).value);
            Assert.Equal(12, Get(AchievementType.UNLOCK_BALL_ALL).value);
            Assert.Equal(5, Get(AchievementType.UNLOCK_THEME_ALL).value);
            foreach (string song in new[] { "Song2.mp3", "Song3.mp3", "Song4.mp3", "Song5.mp3" }) PlayerPrefs.SetString(song, "OPEN");
            Get(AchievementType.UNLOCK_SONG_ALL).UpdateStatus(true);
            Assert.Equal(AchievementStatus.UNLOCK, Get(AchievementType.UNLOCK_SONG_ALL).status);

            // By default only UNLOCK_SONG_5 is the new challenge, and updating it goes straight to
            // RECEIVED rather than UNLOCK.
            Assert.True(Get(AchievementType.UNLOCK_SONG_5).isNewChallenge());
            Assert.False(Get(AchievementType.UNLOCK_SONG_10).isNewChallenge());
            Assert.False(Get(AchievementType.UNLOCK_SONG_ALL).isNewChallenge());
            Get(AchievementType.UNLOCK_SONG_5).UpdateStatus(true);
            Assert.Equal(AchievementStatus.RECEIVED, Get(AchievementType.UNLOCK_SONG_5).status);
            // Setting the remote Unlock_NewChallenge value to 10 moves the new-challenge goal to
            // UNLOCK_SONG_10.
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Unlock_NewChallenge] = 10;
            Assert.True(Get(AchievementType.UNLOCK_SONG_10).isNewChallenge());
        }
    }
}
