/*
 * Checks what happens once a run of the bundled song ends. The continue screen should revive the
 * run only when paid by video or diamonds. The game-over screen should save the score, stars,
 * diamonds and streak, then offer replay, home, doubled diamonds, the next ball or the next song.
 * The ad manager should time its interstitials by delay and by game count. Each test starts a
 * fresh device through Run.Song or Ads, then drives the game with typed commands and reads either
 * the screen dump or the console output captured by Harness.Output.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AfterRunTests
    {
        /// <summary>
        /// The bundled song's file name. It is the suffix of the best-score and best-star prefs
        /// keys, and the NextSong case checks that the next song differs from it.
        /// </summary>
        const string Song = "TrapHipHop.mp3";

        // A run that dies at the fourth tile (score 2) with what it collected set as if picked up.
        static void DieAtTwo(string prefs = null, int diamonds = 0, int stars = 0)
        {
            Run.Song(prefs);
            Harness.Do("down 360 600");
            // These counts are written into the controller after the touch, so the game-over tally
            // sees them without the run picking anything up.
            GameController.controller.diamond = diamonds;
            GameController.controller.stars = stars;
            // A streak maximum of 10 is what the game-over test expects to unlock the "10 perfect
            // jumps in a row" achievement and to store as perfect_count.
            GameController.controller.perfectCountMax = 10;
            Harness.Until(() => UIController.ui.gameover.activeSelf);
        }

        /// <summary>
        /// Columns: button, starting diamonds, an optional follow-up click, expected revive count,
        /// diamonds left and the panel shown. Paying with 100 diamonds leaves 70, so a revive costs
        /// 30. With 15 diamonds NeedDiamonds opens instead and nothing is spent.
        /// </summary>
        [Theory]
        [InlineData("Video", 15, null, 1, 15, "GameUI")]
        [InlineData("Diamond", 100, null, 1, 70, "GameUI")]
        [InlineData("Diamond", 15, null, 0, 15, "NeedDiamonds(Clone)")]
        [InlineData("Cancel", 15, null, 0, 15, "GameOver")]
        [InlineData("Diamond", 5, "Shop(Clone)/Window/Close", 0, 5, "GameOver")]
        public void ContinueScreenResumesTheRunOnlyWhenPaid(string button, int diamonds, string then, int revived, int left, string shown)
        {
            Run.Song("\"diamonds\": " + diamonds);
            Run.Steer(5);
            Harness.Do("move 0 600");
            Harness.Until(() => UIController.ui.continueui.activeSelf);
            // The music time saved at death is read before paying, so the revived run can be
            // checked to resume within 0.1 s of it.
            float saved = Spawner.s.savedMusicTime;

            Harness.Do("click Canvas/Continue/" + button);
            if (then != null) Harness.Do("click Canvas/" + then);
            // Four seconds of game time let a video or a panel change finish before the screen is
            // read.
            Harness.Do("wait 4");
            Assert.True(Program.Find("Canvas/" + shown).activeInHierarchy);
            // The revive pref and the controller's replay count must agree, both 1 after a paid
            // revive and 0 otherwise.
            Assert.Equal(revived, PlayerPrefs.GetInt("revive", 0));
            Assert.Equal(revived, GameController.controller.replayCount);
            Assert.Equal(left, CoreData.instance.GetDiamonds());
            if (revived == 1)
            {
                // A touch after the revive must put the game back to LIVE, proving the run resumed
                // rather than restarted.
                Harness.Do("down 360 600");
                Assert.Equal(GameStatus.LIVE, GameController.controller.game);
                Assert.InRange(SuperpoweredSDK.instance.GetPosition(), saved, saved + 0.1f);
            }
        }

        [Theory]
        [InlineData("Replay")]
        [InlineData("Home")]
        [InlineData("X2Diamond")]
        [InlineData("NextBall")]
        [InlineData("NextSong")]
        public void GameOverScreenSavesTheRunAndOffersTheNextOne(string button)
        {
            // Dies at score 2 carrying 3 diamonds and 1 star.
            DieAtTwo(null, 3, 1);
            Harness.Do("wait 2");
            string screen = Harness.Do("screen");
            Assert.Contains("Canvas/GameOver/Score: 2", screen);
            Assert.Contains("Canvas/GameOver/Diamonds: +3", screen);
            Assert.Contains("Canvas/AchievementPopUp(Clone)/Window/Name: 10 perfect jumps in a row", screen);
            Assert.Equal(2, CoreData.GetBestScore(Song));
            Assert.Equal(1, CoreData.GetBestStars(Song));
            Assert.Equal(10, PlayerPrefs.GetInt("perfect_count"));
            // 18 is the fresh device's 15 diamonds plus the 3 collected.
            Assert.Equal(18, CoreData.instance.GetDiamonds());

            string output = Harness.Output(() =>
            {
                Harness.Do("click Canvas/GameOver/" + button);
                // X2Diamond opens a popup, and it is that popup's Video button that pays out.
                if (button == "X2Diamond") Harness.Do("click Canvas/X2Diamond(Clone)/Window/Video");
                Harness.Do("wait 4");
            });
            switch (button)
            {
                case "Replay":
                    Assert.Contains("song_retry", output);
                    Assert.Equal(1, PlayerPrefs.GetInt("retry"));
                    Assert.Equal(0, GameController.controller.score);
                    // Playing the retried run to its end must print an interstitial, since the
                    // retry counts as a further game.
                    Harness.Do("down 360 600");
                    output = Harness.Output(() => Harness.Until(() => UIController.ui.gameover.activeSelf));
                    Assert.Contains("IronSource: interstitial playing", output);
                    break;
                case "Home":
                    Assert.Equal("Home", Engine.sceneName);
                    break;
                case "X2Diamond":
                    // Doubling adds the same 3 again, so 18 + 3 = 21, and the panel then reads +6.
                    Assert.Equal(21, CoreData.instance.GetDiamonds());
                    Assert.Contains("Canvas/GameOver/Diamonds: +6", Harness.Do("screen"));
                    break;
                case "NextBall":
                    // The next ball is index 1 and a new run starts at once, so the game UI is
                    // shown.
                    Assert.Equal(1, CoreData.GetSelectedBall());
                    Assert.True(UIController.ui.gameui.activeSelf);
                    break;
                case "NextSong":
                    Assert.NotEqual(Song, Spawner.s.song.path);
                    Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType(Spawner.s.song.path, Spawner.s.song.type));
                    break;
            }
            // No exception logged by the engine in any case.
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void BestScoreAndStarsAreKeptWhenHigher()
        {
            // Stored bests of 10 and 3 beat this run's 2 and 1, so they must stay unchanged.
            DieAtTwo("\"bestscoreTrapHipHop.mp3\": 10, \"beststarsTrapHipHop.mp3\": 3", 0, 1);
            Assert.Equal(10, CoreData.GetBestScore(Song));
            Assert.Equal(3, CoreData.GetBestStars(Song));
        }

        /// <summary>
        /// Columns: score, revives already used, debug flag, continue offered. Score 5 earns the
        /// offer and 4 does not. Two used revives or debug mode suppress it.
        /// </summary>
        [Theory]
        [InlineData(5, 0, false, true)]
        [InlineData(5, 1, false, true)]
        [InlineData(4, 0, false, false)]
        [InlineData(5, 2, false, false)]
        [InlineData(5, 0, true, false)]
        public void ContinueIsOfferedWhileRebornsAreLeftAndTheScoreIsHighEnough(int score, int replays, bool debug, bool offered)
        {
            Run.Song();
            Harness.Do("down 360 600");
            GameController.controller.score = score;
            GameController.controller.replayCount = replays;
            Configuration.instance.isDebug = debug;
            // Tutorial mode is cleared so that only the row's values decide the outcome.
            Configuration.instance.isTutorial = false;
            // GameStop is called directly instead of dying, so the score and replay count set
            // above are exactly what it reads.
            GameController.controller.GameStop();
            Assert.Equal(offered, UIController.ui.continueui.activeSelf);
            Assert.Equal(!offered, UIController.ui.gameover.activeSelf);
        }

        [Fact]
        public void CancellingTheContinueScreenWhenAnInterstitialIsDueShowsOne()
        {
            // PlayCount 1 with at most 1 game between interstitials makes one due. Reborn_MinScore
            // 0 lets the continue screen appear at any score.
            Run.Song("\"PlayCount\": 1", "{\"Reborn_MinScore\": 0, \"Ad_MaxGamesBetweenFS\": 1}");
            Harness.Do("down 360 600");
            Harness.Until(() => UIController.ui.continueui.activeSelf && IronSource.Agent.isInterstitialReady());
            Assert.Contains("IronSource: interstitial playing", Harness.Output(() => Harness.Do("click Canvas/Continue/Cancel")));
        }

        /// <summary>
        /// Launches to Home with the given prefs and remote config, waits 4 s, then returns the
        /// printed line that marks an interstitial being shown.
        /// </summary>
        static string Ads(string prefs, string config)
        {
            Harness.Home(d =>
            {
                Harness.Prefs(prefs)(d);
                File.WriteAllText(Path.Combine(d, "config.json"), config);
                // The variable is set inside the prepare step because Launch clears it first and
                // the game reads it only when it starts afterwards.
                Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.Combine(d, "config.json"));
            });
            Harness.Do("wait 4");
            return "IronSource: interstitial playing";
        }

        static string Request()
        {
            // Captures what a single interstitial request prints.
            return Harness.Output(() => AdsManager.instance.RequestInterstitialVideo());
        }

        /// <summary>
        /// Kind 0, 1 and 2 pick the delay before the first ad, between ads, and between a rewarded
        /// video and an ad: 4, 6 and 8 s in this config. A max of 99 games keeps the game count out
        /// of the way.
        /// </summary>
        [Theory]
        [InlineData(0, 4)]
        [InlineData(1, 6)]
        [InlineData(2, 8)]
        public void InterstitialWaitsForTheDelayOfItsKind(int kind, int delay)
        {
            string ad = Ads("", "{\"Ad_DelayBeforeFirstFS\": 4, \"Ad_DelayBetweenFS\": 6, \"Ad_DelayBetweenRVAndFS\": 8, \"Ad_MaxGamesBetweenFS\": 99}");
            AdsManager.instance.SetNextAdsTime(kind);
            // Half a second short of the delay, the request must show nothing. One second later,
            // half a second past it, the request must show the ad.
            Harness.Do("wait " + (delay - 0.5f));
            Assert.DoesNotContain(ad, Request());
            Harness.Do("wait 1");
            Assert.Contains(ad, Request());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EveryThirdGameShowsAnInterstitialAndAClosedOneRestartsTheCount(bool noAds)
        {
            // A 100 s delay means time alone never allows an ad here, so only the count of 3 games
            // can.
            string ad = Ads("\"noads\": " + (noAds ? 1 : 0), "{\"Ad_DelayBetweenFS\": 100, \"Ad_MaxGamesBetweenFS\": 3}");
            AdsManager.instance.SetNextAdsTime(1);
            // The first two requests show nothing, and the third shows the ad unless noads is set.
            Assert.DoesNotContain(ad, Request() + Request());
            Assert.Equal(!noAds, Request().Contains(ad));
            Harness.Do("wait 4");
            // Two more requests after the third show nothing in either case, so the count
            // restarted at the third.
            Assert.DoesNotContain(ad, Request() + Request());
        }
    }
}
