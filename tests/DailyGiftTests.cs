/*
 * Checks the daily gift window. Claiming the due day should pay once and then show a countdown. A
 * ball or song gift should unlock a locked item, and clicking it again should play with it.
 * Closing the window should point the home lists at the gift. The active day should follow from
 * the saved claim number and date. The Home helper saves that claim during the launch's prepare
 * step, before the game starts, so the window opens with it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DailyGiftTests
    {
        const string Window = "Canvas/DailyGift(Clone)/Window/";

        // Home with the last claim saved as that day's number, that many days ago.
        static void Home(int number, int daysAgo)
        {
            Harness.Home(d => Configuration.SetDailyGift(number, DateTime.Now.AddDays(-daysAgo).ToString()));
            // One frame lets the window that opens at startup build its rows.
            Harness.Do("frames 1");
        }

        // The catalogue's song that a gift opened (a fresh device has only the bundled one open).
        static Item Won()
        {
            // Returns the first open song other than the bundled one, which on a fresh device can
            // only have been opened by a gift.
            foreach (Item item in RemoteFilesData.instance.songList.Values)
                if (item.path != "TrapHipHop.mp3" && CoreData.GetSongType(item.path, item.type) == SONGTYPE.OPEN) return item;
            return null;
        }

        [Fact]
        public void DueDayIsClaimedOnceThenTheCountdownShows()
        {
            // Claim number 0 a day ago makes day 1 due, worth 20 diamonds.
            Home(0, 1);
            DailyGift gift = DailyGift.instance;
            Assert.NotNull(gift);
            Assert.Contains(Window + "Day1/Item/Diamond/Text: 20", Harness.Do("screen"));
            Assert.Same(gift.receivedSprite, gift.days[0].sprite);
            Assert.NotSame(gift.receivedSprite, gift.days[1].sprite);

            Assert.Contains("currency_income", Harness.Output(() => Harness.Do("click " + Window + "Buttons/Claim")));
            // 35 is the fresh device's 15 plus the 20 gift.
            Assert.Equal(35, CoreData.instance.GetDiamonds());
            Assert.Same(gift.receivedSprite, gift.days[1].sprite);
            Assert.Equal(1, Configuration.GetDailyGiftNumber());
            // Clicking the claimed day again must not pay twice.
            Harness.Do("click " + Window + "Day1");
            Assert.Equal(35, CoreData.instance.GetDiamonds());
            string screen = Harness.Do("screen");
            Assert.DoesNotContain(Window + "Buttons/Claim", screen);
            Assert.Matches("CountDown: [0-2][0-9] : [0-5][0-9] : [0-5][0-9]", screen);
            // Once today's gift is claimed, no day is active and the call returns -1.
            Assert.Equal(-1, DailyGift.GetActiveDay());
        }

        /// <summary>
        /// Claim number 1 makes day 2 due, a ball. Number 3 makes day 4 due, a song. Neither
        /// changes the 15 diamonds.
        /// </summary>
        [Theory]
        [InlineData(1, "B")]
        [InlineData(3, "S")]
        public void BallOrSongGiftOpensALockedOneAndASecondClaimPlaysIt(int number, string kind)
        {
            Home(number, 1);
            Harness.Do("click " + Window + "Buttons/Claim");
            Assert.Equal(15, CoreData.instance.GetDiamonds());
            string song = "TrapHipHop.mp3";
            if (kind == "B")
            {
                Assert.NotEqual(0, CoreData.GetSelectedBall());
                Assert.True(CoreData.IsOpenBall(CoreData.GetSelectedBall()));
            }
            else
            {
                Assert.Equal(2, CoreData.SongUnlockCount());
                song = Won().path;
                Assert.Contains(Window + "Day4/SongPreview(Clone)/Text: " + Won().name, Harness.Do("screen"));
            }
            // Clicking the day just claimed starts a run with the gift song or the selected ball.
            // The ball's material is named by its index plus one.
            Harness.Do("click " + Window + "Day" + (number + 1));
            Harness.Until(() => Engine.sceneName.StartsWith("Theme"));
            Assert.Equal(song, Spawner.s.song.path);
            Assert.Equal(CoreData.GetSelectedBall() + 1 + "", Ball.b.mr.material.name);
        }

        [Fact]
        public void ClosingAfterASongGiftScrollsTheListToIt()
        {
            Home(3, 1);
            Harness.Do("click " + Window + "Buttons/Claim");
            Harness.Do("click " + Window + "Buttons/Close");
            GameObject row = SongList.instance.items[Won().path];
            // The list is scrolled so the gift song's row sits at the top of the container.
            Assert.Equal(-row.transform.localPosition.y, SongList.instance.container.anchoredPosition.y);
            Assert.Contains(row.name + "/Play/Text: Play", Harness.Do("screen"));
        }

        [Fact]
        public void ClosingAfterABallGiftMarksItSelectedInTheList()
        {
            Home(1, 1);
            Harness.Do("click " + Window + "Buttons/Claim");
            Harness.Do("click " + Window + "Buttons/Close");
            Assert.Contains("Canvas/Home/BallList/Balls/Ball" + CoreData.GetSelectedBall() + "/State: Selected", Harness.Do("screen"));
        }

        /// <summary>
        /// Rows: number 2 claimed today gives -1, a day ago gives 3 and two days ago gives 0.
        /// Number 4 a day ago gives 0, and a claim dated tomorrow gives -1. Calling twice checks
        /// the query changes nothing.
        /// </summary>
        [Theory]
        [InlineData(2, 0, -1)]
        [InlineData(2, 1, 3)]
        [InlineData(2, 2, 0)]
        [InlineData(4, 1, 0)]
        [InlineData(2, -1, -1)]
        public void ActiveDayFollowsTheSavedClaim(int number, int daysAgo, int day)
        {
            Harness.Launch();
            Configuration.SetDailyGift(number, DateTime.Now.AddDays(-daysAgo).ToString());
            Assert.Equal(day, DailyGift.GetActiveDay());
            Assert.Equal(day, DailyGift.GetActiveDay());
        }
    }
}
