/*
 * Tests of rewarded videos and the banner against an IronSource stub whose static fill switch
 * decides whether ads load. Watch waits until a video is ready, clicks, waits four seconds for it
 * to end and returns the game's printed output so the reward line can be checked. Tests that
 * change fill put it back to true in a finally block because IronSource.Agent is shared by every
 * later test.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RewardVideoTests
    {
        // Clicks once a video is ready and lets it play to its end; returns what the game printed.
        static string Watch(string path)
        {
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            // "wait 4" lets the video play to its end, so the reward line is in the captured
            // output.
            return Harness.Output(() => { Harness.Do("click " + path); Harness.Do("wait 4"); });
        }

        [Theory]
        [InlineData("Canvas/Home/FreeVideo", "Canvas/FreeVideo(Clone)/ScrollView/Content/VideoDiamond", "GETDIAMOND", "Canvas/TopBar/Diamonds: 25")]
        [InlineData(null, "Canvas/Home/SongList/AddSong/Video", "UPLOADSONG", "FileSelector(Clone)/Window/Header")]
        public void HomeRewardGoesToItsReceiver(string open, string path, string reward, string shown)
        {
            Harness.Home(Harness.Prefs("\"FreeAddSong\": 0"));
            if (open != null) Harness.Do("click " + open);
            // The game prints the reward kind as "reward: NAME}" once the video ends.
            Assert.Contains("reward: " + reward + "}", Watch(path));
            // The diamond reward shows in the top bar; the upload reward opens the file selector.
            Assert.Contains(shown, Harness.Do("screen"));
            // The two cases expect a different diamondsVideoBonus after their video: 15 after
            // GETDIAMOND, 10 after UPLOADSONG.
            Assert.Equal(reward == "GETDIAMOND" ? 15 : 10, Configuration.instance.diamondsVideoBonus);
            Assert.Empty(Engine.exceptions);
        }

        // With no video ready, the overlay waits three seconds and asks once more.
        [Theory]
        [InlineData(true, "Canvas/TopBar/Diamonds: 25")]
        [InlineData(false, "No video available right now, please try again later.")]
        public void WithoutAReadyVideoTheOverlayWaitsAndTriesOnceMore(bool fill, string shown)
        {
            try
            {
                Harness.Home(data => IronSource.Agent.fill = fill);
                Harness.Do("click Canvas/Home/Shop");
                // No video is ready at the click even with fill on, so the wait-and-retry path is
                // taken in both cases.
                Assert.False(IronSource.Agent.isRewardedVideoAvailable());
                Harness.Do("click Canvas/Shop(Clone)/Window/Package0/Btn");
                Harness.Do("wait 2.9");
                // At 2.9 s the overlay is still waiting; after the second ask it closes, either
                // rewarding or showing the message.
                Assert.True(SceneFader.instance.overlay.activeSelf);
                Harness.Do("wait 4");
                Assert.False(SceneFader.instance.overlay.activeSelf);
                Assert.Contains(shown, Harness.Do("screen"));
            }
            finally
            {
                IronSource.Agent.fill = true;
            }
        }

        [Fact]
        public void ASkippedVideoGivesNothingAndCancelsTheContinueScreen()
        {
            Harness.Home();
            Harness.PlaySong0UntilTheRunEnds(true);
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            Harness.Do("click Canvas/Continue/Video");
            Harness.Do("wait 1");
            // A tap one second in skips the video before its end.
            Harness.Do("tap 360 600");
            Harness.Do("frames 2");
            Assert.Contains("Watch the whole video to get the reward.", Harness.Do("screen"));
            Assert.True(UIController.ui.gameover.activeSelf);
            // A skipped video does not continue the run, so replayCount stays 0 and the game-over
            // screen follows.
            Assert.Equal(0, GameController.controller.replayCount);
        }

        [Fact]
        public void InDebugModeTheRewardComesAtOnce()
        {
            Harness.Home(Harness.Prefs("\"IsDebug\": 1"));
            Harness.Do("click Canvas/Home/Shop");
            Harness.Do("click Canvas/Shop(Clone)/Window/Package0/Btn");
            // In debug mode the package's reward arrives during the click, with no wait.
            Assert.Equal(25, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void FreeVideoListsLockedVideoItemsAndWatchingPlaysWithOne()
        {
            // Balls 0 and 6 are open in prefs, so the list holds locked balls 3 and 9 and a locked
            // song, but not ball 6.
            Harness.Home(Harness.Prefs("", "\"balls\": \"0,6\""));
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Enable_VideoDiamondAtHome] = true;
            Harness.Do("click Canvas/Home/FreeVideo");
            string screen = Harness.Do("screen");
            Assert.Contains("Content/Button(Clone)/Title: Ball 3", screen);
            Assert.Contains("Content/Button(Clone)[1]/Title: Ball 9", screen);
            Assert.Contains("Content/Button(Clone)[2]/Title: Night Drive", screen);
            Assert.DoesNotContain("Ball 6", screen);
            Assert.DoesNotContain("Content/VideoDiamond", screen);

            Watch("Canvas/FreeVideo(Clone)/ScrollView/Content/Button(Clone)");
            // Watching the first entry opens ball 3, selects it and starts a run.
            Harness.Until(() => Engine.sceneName == "Theme0");
            Assert.True(CoreData.IsOpenBall(3) && CoreData.GetSelectedBall() == 3);
        }

        [Fact]
        public void HourlyGiftGivesFiveDiamondsOnceEachHalfHour()
        {
            Harness.Home();
            Harness.Do("click Canvas/Home/FreeVideo");
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            // The second click within the wait adds nothing; the button then counts down from 29
            // minutes.
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            Assert.Equal(20, CoreData.instance.GetDiamonds());
            Assert.Contains("Window/Hourly/Text: 29 : 5", Harness.Do("screen"));

            // Back-dating the stored gift time by 30 minutes makes the gift due; one frame later
            // the button reads FREE and a click adds 5 more.
            Configuration.SetGiftTime("hourlygift_time", DateTime.Now.AddMinutes(-30).ToString());
            Harness.Do("frames 1");
            Assert.Contains("Window/Hourly/Text: FREE", Harness.Do("screen"));
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            Assert.Equal(25, CoreData.instance.GetDiamonds());
        }

        // The banner shows unless no-ads; a list makes room for it until its load fails.
        [Theory]
        [InlineData(false, true, 1.5f, AdNetwork.BANNER_STATUS.SHOWING, 80f)]
        [InlineData(false, false, 0f, AdNetwork.BANNER_STATUS.LOADING, 80f)]
        [InlineData(false, false, 1.5f, AdNetwork.BANNER_STATUS.FAILED, 0f)]
        [InlineData(true, true, 1.5f, AdNetwork.BANNER_STATUS.FAILED, 0f)]
        public void BannerShowsUnlessNoAdsAndListsMakeRoomUntilItFails(bool noAds, bool fill, float wait, AdNetwork.BANNER_STATUS status, float bottom)
        {
            try
            {
                // No-ads hides the banner even when ads load; without fill it is still loading at
                // once and has failed after 1.5 s.
                Harness.Home(data => { Harness.Prefs(noAds ? "\"noads\": 1" : "")(data); IronSource.Agent.fill = fill; });
                Harness.Do("wait " + wait);
                Assert.Equal(status, AdsManager.instance.GetBannerStatus());
                Harness.Do("click Canvas/Home/FreeVideo");
                // The list's bottom offset is 80 while the banner shows or loads and 0 once it has
                // failed or no-ads is on.
                Assert.Equal(bottom, ((RectTransform)Program.Find("Canvas/FreeVideo(Clone)/ScrollView").transform).offsetMin.y);
            }
            finally
            {
                IronSource.Agent.fill = true;
            }
        }
    }
}
