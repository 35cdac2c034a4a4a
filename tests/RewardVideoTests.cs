using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RewardVideoTests
    {
        const string Songs = "Canvas/Home/SongList/ScrollView/Content/";

        static void Prefs(string data, string ints, string strings = "")
        {
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"int\": {" + ints + "}, \"string\": {" + strings + "}, \"float\": {}}");
        }

        // Clicks once a video is ready and lets it play to its end; returns what the game printed.
        static string Watch(string path)
        {
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            return Harness.Output(() => { Harness.Do("click " + path); Harness.Do("wait 4"); });
        }

        // A first run to its end: the continue screen (any score earns it) or the game-over screen.
        static void Die(bool continueScreen)
        {
            Harness.Home();
            if (continueScreen) RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Reborn_MinScore] = 0;
            Harness.Do("click " + Songs + "Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            Harness.Do("down 360 600");
            Harness.Until(() => (continueScreen ? UIController.ui.continueui : UIController.ui.gameover).activeSelf);
            Harness.Do("up");
        }

        [Theory]
        [InlineData(null, "Canvas/Home/BallList/Balls/Ball3", "UNLOCKBALL", "Balls/Ball3/State: Selected")]
        [InlineData(null, "Canvas/Home/ThemeList/Themes/Theme2", "UNLOCKTHEME", "Themes/Theme2/State: Selected")]
        [InlineData(null, Songs + "Song2/Play", "UNLOCKSONG", "Content/Song2/Play/Text: Play")]
        [InlineData("Canvas/Home/FreeVideo", "Canvas/FreeVideo(Clone)/ScrollView/Content/VideoDiamond", "GETDIAMOND", "Canvas/TopBar/Diamonds: 25")]
        [InlineData(null, "Canvas/Home/SongList/AddSong/Video", "UPLOADSONG", "FileSelector(Clone)/Window/Header")]
        public void HomeRewardGoesToItsReceiver(string open, string path, string reward, string shown)
        {
            Harness.Home(data => Prefs(data, "\"FreeAddSong\": 0"));
            if (open != null) Harness.Do("click " + open);
            Assert.Contains("reward: " + reward + "}", Watch(path));
            Assert.Contains(shown, Harness.Do("screen"));
            Assert.Equal(reward == "GETDIAMOND" ? 15 : 10, Configuration.instance.diamondsVideoBonus);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ContinueRewardResumesTheRun()
        {
            Die(true);
            Watch("Canvas/Continue/Video");
            Assert.False(UIController.ui.continueui.activeSelf);
            Assert.True(UIController.ui.gameui.activeSelf);
            Assert.Equal(1, GameController.controller.replayCount);
        }

        [Theory]
        [InlineData("Canvas/GameOver/NextBall")]
        [InlineData("Canvas/GameOver/NextSong")]
        [InlineData("Canvas/GameOver/X2Diamond")]
        public void GameOverRewardGoesToItsReceiver(string path)
        {
            Die(false);
            GameController.controller.diamond = 7;
            string song = UIController.ui.gameover.GetComponent<GameCompletedUI>().nextSongText.text;
            if (path.EndsWith("X2Diamond")) Harness.Do("click " + path);
            Watch(path.EndsWith("X2Diamond") ? "Canvas/X2Diamond(Clone)/Window/Video" : path);
            if (path.EndsWith("X2Diamond"))
                Assert.True(CoreData.instance.GetDiamonds() == 22 && GameController.controller.diamond == 14);
            else if (path.EndsWith("NextBall"))
                Assert.True(CoreData.IsOpenBall(1) && CoreData.GetSelectedBall() == 1 && UIController.ui.gameui.activeSelf);
            else
                Harness.Until(() => Spawner.s.song.name == song);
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
                Assert.False(IronSource.Agent.isRewardedVideoAvailable());
                Harness.Do("click Canvas/Shop(Clone)/Window/Package0/Btn");
                Harness.Do("wait 2.9");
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
            Die(true);
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            Harness.Do("click Canvas/Continue/Video");
            Harness.Do("wait 1");
            Harness.Do("tap 360 600");
            Harness.Do("frames 2");
            Assert.Contains("Watch the whole video to get the reward.", Harness.Do("screen"));
            Assert.True(UIController.ui.gameover.activeSelf);
            Assert.Equal(0, GameController.controller.replayCount);
        }

        [Fact]
        public void InDebugModeTheRewardComesAtOnce()
        {
            Harness.Home(data => Prefs(data, "\"IsDebug\": 1"));
            Harness.Do("click Canvas/Home/Shop");
            Harness.Do("click Canvas/Shop(Clone)/Window/Package0/Btn");
            Assert.Equal(25, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void FreeVideoListsLockedVideoItemsAndWatchingPlaysWithOne()
        {
            Harness.Home(data => Prefs(data, "", "\"balls\": \"0,6\""));
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Enable_VideoDiamondAtHome] = true;
            Harness.Do("click Canvas/Home/FreeVideo");
            string screen = Harness.Do("screen");
            Assert.Contains("Content/Button(Clone)/Title: Ball 3", screen);
            Assert.Contains("Content/Button(Clone)[1]/Title: Ball 9", screen);
            Assert.Contains("Content/Button(Clone)[2]/Title: Night Drive", screen);
            Assert.DoesNotContain("Ball 6", screen);
            Assert.DoesNotContain("Content/VideoDiamond", screen);

            Watch("Canvas/FreeVideo(Clone)/ScrollView/Content/Button(Clone)");
            Harness.Until(() => Engine.sceneName == "Theme0");
            Assert.True(CoreData.IsOpenBall(3) && CoreData.GetSelectedBall() == 3);
        }

        [Fact]
        public void HourlyGiftGivesFiveDiamondsOnceEachHalfHour()
        {
            Harness.Home();
            Harness.Do("click Canvas/Home/FreeVideo");
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            Assert.Equal(20, CoreData.instance.GetDiamonds());
            Assert.Contains("Window/Hourly/Text: 29 : 5", Harness.Do("screen"));

            Configuration.SetGiftTime("hourlygift_time", DateTime.Now.AddMinutes(-30).ToString());
            Harness.Do("frames 1");
            Assert.Contains("Window/Hourly/Text: FREE", Harness.Do("screen"));
            Harness.Do("click Canvas/FreeVideo(Clone)/Window/Hourly");
            Assert.Equal(25, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void UnlockPushSongUnlocksItsSongByVideo()
        {
            Harness.Home();
            Harness.Do("click " + Songs + "Song3/Play");
            Assert.Equal("Song4.mp3", UnlockPushSong.songid);
            Watch("Canvas/UnlockPushSong(Clone)/Window/Unlock");
            Assert.Null(UnlockPushSong.songid);
            Assert.Contains("Content/Song3/Play/Text: Play", Harness.Do("screen"));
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
                Harness.Home(data => { Prefs(data, noAds ? "\"noads\": 1" : ""); IronSource.Agent.fill = fill; });
                Harness.Do("wait " + wait);
                Assert.Equal(status, AdsManager.instance.GetBannerStatus());
                Harness.Do("click Canvas/Home/FreeVideo");
                Assert.Equal(bottom, ((RectTransform)Program.Find("Canvas/FreeVideo(Clone)/ScrollView").transform).offsetMin.y);
            }
            finally
            {
                IronSource.Agent.fill = true;
            }
        }
    }
}
