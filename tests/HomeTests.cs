/*
 * Checks the home screen. The song list should unlock songs by diamonds, video or push, and should
 * scroll, reload, rebuild and clear. The ball and theme lists should select and unlock items, and
 * the run should use the choice. The top bar badge and the home music should follow the game.
 * CoreData should keep open songs, balls and themes as sets, with a theme per song. Each test
 * starts on a fresh device whose daily gift window opens, so the Home helper closes it first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HomeTests
    {
        const string Songs = "Canvas/Home/SongList/ScrollView/Content/";

        // Home on a fresh device with the saved values set first, the daily gift closed.
        static void Home(Action prefs = null)
        {
            // The prefs action runs as the launch's prepare step, after the new data folder exists
            // and before the game starts.
            Harness.Home(d => prefs?.Invoke());
            Harness.Do("click Canvas/DailyGift(Clone)/Window/Buttons/Close");
        }

        // Clicks, runs frames until the result shows (videos take seconds) and returns what the game printed.
        static string Click(string path, Func<bool> until = null)
        {
            return Harness.Output(() => { Harness.Do("click " + path); if (until != null) Harness.Until(until); });
        }

        static Func<bool> Open(string song)
        {
            // Passing "LOCK" as the catalogue type means only a saved unlock yields OPEN.
            return () => CoreData.GetSongType(song, "LOCK") == SONGTYPE.OPEN;
        }

        [Fact]
        public void SongListShowsEverySongAndUnlocksByDiamondsVideoOrPush()
        {
            Home(() =>
            {
                PlayerPrefs.SetInt("diamonds", 90);
                PlayerPrefs.SetInt("bestscoreSong2.mp3", 42);
                PlayerPrefs.SetInt("beststarsSong2.mp3", 2);
                // A local song with its path and name Base64 encoded is expected at the top of the
                // list as Song0.
                File.WriteAllText(Path.Combine(Harness.Data, "songlocal.csv"), "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n" + Util.Base64Encode("/sd/mine.mp3") + "," + Util.Base64Encode("Mine") + ",100,0,0,OPEN,1");
            });
            string screen = Harness.Do("screen");
            Assert.Contains(Songs + "Song0/Name: Mine", screen);
            Assert.Contains(Songs + "Song0/Details/Text", screen);
            Assert.Contains(Songs + "Song2/Best: Best: 42", screen);
            // A stored best of 2 stars lights exactly two of the three star images.
            Assert.Equal(2, Enumerable.Range(0, 3).Count(i => Program.Find(Songs + "Song2/Stars/Star" + i).activeSelf));

            // Song2 is bought with the 90 stored diamonds, which logs item_buy.
            Assert.Contains("item_buy", Click(Songs + "Song2/Play"));
            Harness.Do("click " + Songs + "Song5/Play");
            Assert.Contains("You need 60 more diamonds", Harness.Do("screen"));
            // The NeedDiamonds window's Video button unlocks Song5 once the video finishes, so the
            // click waits for it.
            Click("Canvas/NeedDiamonds(Clone)/Window/Video", Open("Song5.mp3"));
            Click(Songs + "Song3/Play", Open("Song3.mp3"));
            Harness.Do("click " + Songs + "Song4/Play");
            // Song4 is a push song, unlocked through its own window.
            Click("Canvas/UnlockPushSong(Clone)/Window/Unlock", Open("Song4.mp3"));
            foreach (int i in new[] { 2, 3, 4, 5 })
                Assert.Contains(Songs + "Song" + i + "/Play/Text: Play", Harness.Do("screen"));

            Harness.Do("click " + Songs + "Song4/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            Assert.Equal("Song4.mp3", Spawner.s.song.path);
        }

        [Fact]
        public void SongListScrollsReloadsRebuildsAndClears()
        {
            Home();
            SongList list = SongList.instance;
            list.ScrollToSong("Song4.mp3");
            // Song4 sits three rows down, so the list scrolls by three item heights.
            Assert.Equal(3 * SongList.itemHeight, list.container.anchoredPosition.y);

            PlayerPrefs.SetString("Song2.mp3", "OPEN");
            list.ReloadSongs();
            // Saving Song2 as OPEN and reloading turns its row, Song1 here without a local song,
            // to Play.
            Assert.Contains(Songs + "Song1/Play/Text: Play", Harness.Do("screen"));

            RemoteFilesData.instance.localSongList.Add("/sd/new.mp3", new Item("/sd/new.mp3", "New", 100, 0, 0, "OPEN", 1));
            list.BuidListNew();
            Harness.Do("frames 1");
            Assert.Contains(Songs + "Song0/Name: New", Harness.Do("screen"));
            // The rebuild puts the new local song first, making 6 rows.
            Assert.Equal(6, list.items.Count);

            list.ClearAllItems();
            Harness.Do("frames 1");
            Assert.Empty(list.items);
            // Clearing empties the dictionary, and after a frame the rows are gone.
            Assert.Null(Program.Find(Songs + "Song0"));
        }

        [Fact]
        public void BallListSelectsBuysAndUnlocksByVideoAndTheRunUsesTheBall()
        {
            Home(() => PlayerPrefs.SetInt("diamonds", 100));
            // 100 diamonds buy Ball2 outright, selecting it and leaving 0.
            Assert.Matches("Change_Ball {BallID: 2}(.|\n)*item_buy", Click("Canvas/Home/BallList/Balls/Ball2"));
            Assert.Contains("Diamonds: 0", Harness.Do("screen"));
            Assert.Contains("Change_Ball {BallID: 0}", Click("Canvas/Home/BallList/Balls/Ball0"));

            // Ball3 is unlocked by video and becomes selected.
            Click("Canvas/Home/BallList/Balls/Ball3", () => CoreData.IsOpenBall(3));
            Assert.Contains("Canvas/Home/BallList/Balls/Ball3/State: Selected", Harness.Do("screen"));
            Harness.Do("click Canvas/Home/BallList/Balls/Ball4");
            Assert.False(CoreData.IsOpenBall(4));
            // Ball4 stays locked with no diamonds left, and the shop opens.
            Assert.NotNull(Program.Find("Canvas/Shop(Clone)"));

            Harness.Do("click " + Songs + "Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            // The run uses Ball3, whose material is named by its index plus one.
            Assert.Equal("4", Ball.b.mr.material.name);
        }

        [Fact]
        public void ThemeListSelectsAndUnlocksThemesAndTheSongsThemeIsPlayed()
        {
            Home();
            Assert.Contains("Change_Theme {ThemeID: 1}", Click("Canvas/Home/ThemeList/Themes/Theme1"));
            Click("Canvas/Home/ThemeList/Themes/Theme3", () => CoreData.IsOpenTheme(3));
            // Unlocking Theme3 also makes it the bundled song's theme, so that song is played in
            // the Theme3 scene.
            Assert.Equal(3, CoreData.GetSelectedTheme("TrapHipHop.mp3"));

            Harness.Do("click " + Songs + "Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme3");
        }

        [Fact]
        public void TopBarBadgeAndHomeMusicFollowTheGame()
        {
            Home();
            // A fresh device has one claimable achievement, shown as a badge of 1.
            Assert.Contains("Canvas/Home/Achievements/Badge: 1", Harness.Do("screen"));
            Assert.True(SuperpoweredSDK.instance.IsPlaying());

            Harness.Do("click Canvas/Home/Achievements");
            Assert.Contains("currency_income", Click("Canvas/Achievements/ScrollView/Content/Item(Clone)[23]/Claim"));
            string screen = Harness.Do("screen");
            // Claiming it adds 20 to the fresh 15, and the badge disappears.
            Assert.Contains("Canvas/TopBar/Diamonds: 35", screen);
            Assert.DoesNotContain("Badge", screen);

            Harness.Do("click Canvas/Achievements/Close");
            Assert.Contains("PreviewSong {SongName: Song2}", Click(Songs + "Song1/Preview"));
            Harness.Do("wait 1");
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
            // Unlocking Theme2 stops the home music while it runs. The music plays again a frame
            // after the theme opens.
            Click("Canvas/Home/ThemeList/Themes/Theme2", () => !SuperpoweredSDK.instance.IsPlaying());
            Harness.Until(() => CoreData.IsOpenTheme(2));
            Harness.Do("frames 1");
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
        }

        [Fact]
        public void NewChallengeTurnsOnTheGridModesOnceEnoughSongsAreOpen()
        {
            Home(() =>
            {
                // With the bundled song, five songs are open.
                foreach (string song in new[] { "Song2.mp3", "Song3.mp3", "Song4.mp3", "Song5.mp3" }) PlayerPrefs.SetString(song, "OPEN");
                PlayerPrefs.SetInt("PlayCount", 1);
                PlayerPrefs.SetInt("isAutoPlay", 1);
            });
            Assert.True(CoreData.CheckNewChallenge());
            Harness.Do("click " + Songs + "Song1/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            Harness.Do("tap 360 600");
            // The grid mode is proven by more active platforms than Block_Total allows, waited for
            // up to 60 s of game time.
            Harness.Until(() => Engine.Roots.Count(r => r.activeSelf && r.GetComponent<Platform>() != null) > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total), 60);
        }

        [Fact]
        public void CoreDataKeepsSongStatesAndUnlockCount()
        {
            Home();
            Assert.Equal(SONGTYPE.LOCK, CoreData.GetSongType("Song2.mp3", "LOCK"));
            // Only the bundled song is open on a fresh device.
            Assert.Equal(1, CoreData.SongUnlockCount());
            CoreData.instance.SetOpenSong("Song2.mp3");
            CoreData.instance.SetOpenSong("Song2.mp3");
            Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Song2.mp3", "LOCK"));
            // Opening Song2 twice counts once, giving 2.
            Assert.Equal(2, CoreData.SongUnlockCount());
            // Two open songs are not enough for the new challenge, while five are.
            Assert.False(CoreData.CheckNewChallenge());

            CoreData.instance.SetOpenSong("Song3.mp3");
            CoreData.instance.SetOpenSong("Song4.mp3");
            // The random pick only returns songs that are not open, so with Song5 the only one
            // left it is returned every time, and null once all are open.
            for (int i = 0; i < 20; i++) Assert.Equal("Song5.mp3", CoreData.instance.GetRandomSong().path);
            CoreData.instance.SetOpenSong("Song5.mp3");
            Assert.Null(CoreData.instance.GetRandomSong());
            Assert.True(CoreData.CheckNewChallenge());
        }

        [Fact]
        public void BallsAndThemesAreKeptAsSetsAndThemesPerSong()
        {
            Home();
            CoreData.SetOpenBall(4);
            CoreData.SetOpenBall(4);
            CoreData.SetOpenTheme(3);
            // Balls are kept as a comma list without duplicates, and opening one selects it.
            Assert.Equal("0,4", PlayerPrefs.GetString("balls"));
            Assert.Equal(4, CoreData.GetSelectedBall());
            // A fresh device already has themes 0 and 1.
            Assert.Equal("0,1,3", PlayerPrefs.GetString("themes"));

            CoreData.instance.SetSelectedTheme(3);
            PlayerPrefs.SetInt("selected_themeSong2.mp3", 1);
            Assert.Equal(3, CoreData.GetSelectedTheme("TrapHipHop.mp3"));
            Assert.Equal(1, CoreData.GetSelectedTheme("Song2.mp3"));
            Assert.Equal(3, CoreData.GetSelectedTheme("Song3.mp3"));
            Configuration.instance.forceTheme = 5;
            // The forced theme overrides both the general choice and any per-song one.
            Assert.Equal(5, CoreData.GetSelectedTheme("Song2.mp3"));
        }
    }
}
