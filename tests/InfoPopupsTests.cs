/*
 * Drives the running game through Harness text commands (click, tap, wait, screen) to check the
 * rate-us prompt, the credits, the developer menu, the exit popup, the tips, the touch tip and
 * message popups. Each test first builds a device with Harness.Home and Harness.Prefs. It then
 * acts through Do and checks the result through Program.Find, PlayerPrefs and the game's
 * singletons. Some tests restart or reset the game, and they read state again only after that.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Rate us, credits, the developer menu, exit, tips and messages.
    public class InfoPopupsTests
    {
        /// <summary>
        /// Path prefix of the developer menu window; a button path is appended to it, as in Dev +
        /// "Menu/Reset".
        /// </summary>
        const string Dev = "click Canvas/DevInfo(Clone)/Window/";

        static string Do(string command) { return Harness.Do(command); }

        /// <summary>
        /// A popup counts as open while its clone exists under Canvas, so closing only shows once
        /// the object is gone, which is why the close steps below are followed by a wait.
        /// </summary>
        static bool Open(string popup) { return Program.Find("Canvas/" + popup + "(Clone)") != null; }

        // Plays the first song, holding the finger still.
        static void Run()
        {
            // Taps Play on the first song in the home list.
            Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
            // The touch must reach the game scene, so the press waits until Theme0 is loaded.
            Harness.Until(() => Engine.sceneName == "Theme0");
            // A press with no release keeps the finger down, so the run goes on until a test sends
            // up.
            Do("down 360 600");
        }

        static void OpenDevInfo()
        {
            // Opens the credits; the tap near the top edge counts as a version tap, and with
            // IsAdmin already saved one tap is enough to open the developer menu.
            Do("click Canvas/Home/Credit");
            Do("tap 360 10");
            Do("wait 1");
        }

        [Fact]
        public void GameOverOpensRateUsAfterEnoughPlays()
        {
            // The run itself must raise PlayCount from four to the five that the theory below
            // needs, with a best of 60 above the first threshold of 50.
            Harness.Home(Harness.Prefs("\"PlayCount\":4,\"bestscoreTrapHipHop.mp3\":60"));
            Harness.PlaySong0UntilTheRunEnds();
            Assert.True(Open("RateUs"));
        }

        [Theory]
        [InlineData("Rate", 99, false)]
        [InlineData("Later", 1, true)]
        [InlineData("DontAsk", 99, false)]
        public void RateOpensTheStoreLaterAsksOnceMoreDontAskNever(string button, int rateLater, bool asksAgain)
        {
            // Five plays and a best of 200 pass the check for RateLater 0 and 1, so the prompt
            // opens on the first call.
            Harness.Home(Harness.Prefs("\"PlayCount\":5,\"bestscoreTrapHipHop.mp3\":200"));
            Engine.Run(RateUs.CheckAndOpenRate);
            // Only Rate prints the store URL, so the Equal checks both that Rate opens it and that
            // the other two buttons do not.
            string output = Harness.Output(() => Do("click Canvas/RateUs(Clone)/Window/" + button));
            Assert.Equal(button == "Rate", output.Contains("OpenURL: " + Util.GetAppUrl()));
            // The wait lets the clicked popup close, so the later Open sees only a newly opened
            // prompt; Rate and DontAsk store 99, Later stores 1.
            Do("wait 1");
            Assert.Equal(rateLater, PlayerPrefs.GetInt("RateLater"));
            // The second check opens the prompt again only after Later, whose RateLater of 1 still
            // lets a best of 200 pass.
            Engine.Run(RateUs.CheckAndOpenRate);
            Assert.Equal(asksAgain, Open("RateUs"));
        }

        // A locked song's best score never counts.
        [Theory]
        [InlineData(5, 51, 0, true)]
        [InlineData(4, 51, 0, false)]
        [InlineData(5, 50, 0, false)]
        [InlineData(5, 151, 1, true)]
        [InlineData(5, 150, 1, false)]
        [InlineData(5, 999, 2, false)]
        public void RateUsNeedsEnoughPlaysAndABestScoreOnAnOpenSong(int plays, int best, int later, bool asks)
        {
            // Only the TrapHipHop best is counted, and Song2's 999 is ignored. The threshold grows
            // with RateLater: at 0 the best must exceed 50 (51 asks, 50 does not), at 1 it must
            // exceed 150, and at 2 even 999 does not ask. Four plays never ask.
            Harness.Home(Harness.Prefs("\"PlayCount\":" + plays + ",\"bestscoreTrapHipHop.mp3\":" + best + ",\"bestscoreSong2.mp3\":999,\"RateLater\":" + later));
            Engine.Run(RateUs.CheckAndOpenRate);
            Assert.Equal(asks, Open("RateUs"));
        }

        [Fact]
        public void CreditsShowTheVersionAndTwentyVersionTapsOpenTheDeveloperMenu()
        {
            // versionClick is a static counter that outlives a single test in the process, so it
            // is reset through reflection to make the tap count start at zero.
            typeof(Credit).GetField("versionClick", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            Harness.Home();
            Do("click Canvas/Home/Credit");
            Assert.Contains("Window/Version: V1.0.0", Do("screen"));
            // A tap in the middle of the screen closes the credits, and the wait lets the closing
            // finish.
            Do("tap 360 600");
            Do("wait 1");
            Assert.False(Open("Credit"));

            Do("click Canvas/Home/Credit");
            // Twenty-one taps at the top are not enough; the twenty-second opens the developer
            // menu, closes the credits and sets admin.
            for (int i = 0; i < 21; i++) Do("tap 360 10");
            Assert.False(Open("DevInfo"));
            Do("tap 360 10");
            Do("wait 1");
            Assert.True(Open("DevInfo"));
            Assert.False(Open("Credit"));
            Assert.True(Configuration.isAdmin());
        }

        [Fact]
        public void DeveloperMenuShowsKeysTogglesOptionsAndSettings()
        {
            Harness.Home(Harness.Prefs("\"IsAdmin\":1"));
            OpenDevInfo();
            string screen = Do("screen");
            // Each SDK key row must show a value starting with a non-blank character.
            foreach (string key in new[] { "Firebase", "Facebook", "Ironsource", "Appsflyer", "Soomla" }) Assert.Matches(key + "/Value: \\S", screen);
            // The Facebook row's button copies a value to the clipboard, which appears in the
            // output.
            Assert.Contains("Clipboard: 100000000000001", Harness.Output(() => Do(Dev + "Facebook/Button")));

            // Clicking each option once flips it: debug and autoplay turn on, superpowered turns
            // off, neon tiles turn on, and the diamonds become 1000.
            foreach (string option in new[] { "DebugMode", "Superpowered", "AutoPlay", "Neon" }) Do(Dev + "Menu/" + option);
            Assert.Equal(1000, CoreData.instance.GetDiamonds());
            Assert.True(Configuration.instance.isDebug && !Configuration.instance.isSuperpowered && Configuration.instance.isAutoPlay);
            Assert.True(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles));
            // Picking option 3 stores theme 2 for the song, so the list index is one above the
            // stored theme.
            Do("pick Canvas/DevInfo(Clone)/Window/Menu/ThemeSelection 3");
            Assert.Equal(2, CoreData.GetSelectedTheme("TrapHipHop.mp3"));

            // A 301-character value checks the cut: the settings text keeps 300 characters and
            // adds three dots, and it colours each value red.
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Songs_MIDI_Path] = new string('x', 301);
            Do(Dev + "Menu/ShowSetting");
            string details = Program.Find("Canvas/DevInfo(Clone)/Details/Scroll View/Viewport/Content/Text").GetComponent<Text>().text;
            // Each remote key gives one line that ends in a newline, so splitting yields one more
            // piece than there are keys.
            Assert.Equal(RemoteCfg.instance.RemoteDict.Count, details.Split('\n').Length - 1);
            Assert.Contains("RateAtScore: <color='#FF0000'>50</color>", details);
            Assert.Contains("Songs_MIDI_Path: <color='#FF0000'>" + new string('x', 300) + "...</color>", details);
        }

        [Fact]
        public void DeveloperTogglesSurviveARestart()
        {
            Harness.Home(Harness.Prefs("\"IsAdmin\":1"));
            OpenDevInfo();
            foreach (string option in new[] { "DebugMode", "Superpowered", "AutoPlay", "Neon" }) Do(Dev + "Menu/" + option);
            Do("pick Canvas/DevInfo(Clone)/Window/Menu/ThemeSelection 4");

            // Restart reloads from saved data, so the checks below show that the toggles and the
            // picked theme (4 gives forceTheme 3) were saved.
            Harness.Restart();
            Assert.True(Configuration.instance.isDebug && !Configuration.instance.isSuperpowered && Configuration.instance.isAutoPlay);
            Assert.True(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles));
            Assert.Equal(3, Configuration.instance.forceTheme);
            OpenDevInfo();
            // With debug on, the debug button offers Disable.
            Assert.Contains("Menu/DebugMode/Disable", Do("screen"));
        }

        [Fact]
        public void OpeningTheDeveloperMenuLeavesALaterServerNeonValueInForce()
        {
            Harness.Home(Harness.Prefs("\"IsAdmin\":1"));
            OpenDevInfo();
            // The config file is written between shutdown and the next launch and named through
            // GAME_REMOTE_CONFIG, so the server's true for neon tiles comes after the developer
            // menu was opened and must still be in force.
            Harness.Restart(data =>
            {
                File.WriteAllText(Path.Combine(data, "config.json"), "{\"Enable_NeonTiles\": true}");
                System.Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.Combine(data, "config.json"));
            });
            Assert.True(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles));
        }

        [Fact]
        public void ResetWipesTheDeviceAndStartsAgainWith15Diamonds()
        {
            Harness.Home(data =>
            {
                // The prefs and a one-row local song file are written to the data folder before
                // launch, which gives exactly one local song.
                Harness.Prefs("\"IsAdmin\":1,\"diamonds\":500")(data);
                File.WriteAllText(Path.Combine(data, "songlocal.csv"), "Path,Name\nmine,Mine");
            });
            Assert.Single(RemoteFilesData.instance.localSongList);
            OpenDevInfo();
            Do(Dev + "Menu/Reset");
            // Reset goes to the Init scene at once. The game then starts over to Home with 15
            // diamonds, admin off, no local songs and the csv file deleted.
            Assert.Equal("Init", Engine.sceneName);
            Harness.Until(() => Engine.sceneName == "Home");
            Assert.Equal(15, CoreData.instance.GetDiamonds());
            Assert.False(Configuration.isAdmin());
            Assert.Empty(RemoteFilesData.instance.localSongList);
            Assert.False(File.Exists(Path.Combine(Harness.Data, "songlocal.csv")));
        }

        [Fact]
        public void ExitPopupQuitsTheGame()
        {
            Harness.Home();
            Do("click Canvas/Home/Exit");
            Do("click Canvas/ExitPopUp(Clone)/Window/Yes");
            // The Yes button is checked through the engine's quit request flag.
            Assert.True(Engine.quitRequested);
        }

        [Fact]
        public void TipsShowAtHomeWithACloseButtonAndAsHowToPlayInTheTutorial()
        {
            Harness.Home();
            Do("click Canvas/Home/Tips");
            string screen = Do("screen");
            Assert.Contains("Window/Title1: Tips", screen);
            Assert.Contains("Window/Close/Text: Close", screen);
            Assert.DoesNotContain("Title2", screen);
            // Six seconds pass with no click on Close, and by then the home tips popup is gone.
            Do("wait 6");
            Assert.False(Open("Tips"));

            Run();
            // One frame lets the tutorial's how-to-play popup appear. It uses the second title and
            // has no close button.
            Do("frames 1");
            screen = Do("screen");
            Assert.Contains("Window/Title2: How to play", screen);
            Assert.DoesNotContain("Title1", screen);
            Assert.DoesNotContain("Window/Close", screen);
        }

        [Fact]
        public void TouchTipFadesInAtTheTutorialsEndThenShowsGameOver()
        {
            Harness.Home();
            Run();
            // The touch tip shows only once the tutorial ends, and game over stays hidden while it
            // is up.
            Harness.Until(() => UIController.ui.touchTip.activeSelf);
            Assert.False(UIController.ui.gameover.activeSelf);
            Do("frames 1");
            Assert.Contains("Canvas/TouchTip/Text: Hold and slide", Do("screen"));
            // Releasing the finger and tapping ends the run with DIE; game over follows after
            // about three seconds, with no exception logged.
            Do("up");
            Do("tap 360 600");
            Assert.Equal(GameStatus.DIE, GameController.controller.game);
            Do("wait 3.1");
            Assert.True(UIController.ui.gameover.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void MessagePopupShowsTheTextAndClosesOrReloadsHome()
        {
            Harness.Home();
            // A plain message closes its popup on Close and leaves Home in place.
            Engine.Run(() => Util.ShowMessage("Hi"));
            Assert.Contains("MessagePopup(Clone)/Window/Message: Hi", Do("screen"));
            Do("click Canvas/MessagePopup(Clone)/Window/Close");
            Do("wait 1");
            Assert.False(Open("MessagePopup"));

            // The old HomeManager is kept to compare after Close: Unity's == reports a destroyed
            // object as null.
            HomeManager home = HomeManager.instance;
            Engine.Run(() => Util.ShowMessage("Bye", 1));
            Do("click Canvas/MessagePopup(Clone)/Window/Close");
            // With a second argument of 1, Close reloads Home, so the old instance is destroyed
            // and a new one exists.
            Assert.True(home == null && HomeManager.instance != null);
        }
    }
}
