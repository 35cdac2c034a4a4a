/*
 * Checks adding the player's own mp3 files through the file selector over the storages named in
 * GAME_STORAGE. It covers the import prompt, the free, diamond and video prices, removal, debug
 * bulk add and the songlocal.csv round trip. Home copies a bundled mp3 to each given path under a
 * fresh folder and launches with PlayCount 3. Import picks the first file, confirms and returns
 * the screen. Dispose clears the variable and deletes the folder after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalSongTests : IDisposable
    {
        const string F = "Canvas/FileSelector(Clone)/";
        const string Items = F + "ScrollView/Content/";
        /// <summary>
        /// Static so that Dispose can remove the folder made by the static Home; each call replaces
        /// it.
        /// </summary>
        static string Storage;

        // A new device whose storages a and b hold these mp3 files (paths from the storage folder), tutorial done.
        static void Home(string prefs = "", params string[] files)
        {
            Storage = Path.Combine(Harness.Temp, Guid.NewGuid().ToString("N"));
            foreach (string f in files)
            {
                // Subfolders in the given path are created before the copy.
                Directory.CreateDirectory(Path.GetDirectoryName(Storage + "/" + f));
                File.Copy(AppContext.BaseDirectory + "songs/Song3.mp3", Storage + "/" + f);
            }
            Harness.Home(d =>
            {
                // Both storages go in one value joined by |.
                Environment.SetEnvironmentVariable("GAME_STORAGE", Storage + "/a|" + Storage + "/b");
                Harness.Prefs("\"PlayCount\":3" + prefs)(d);
            });
        }

        /// <summary>
        /// Runs the commands in order and joins their outputs with newlines, so an assertion can
        /// look at the last screen.
        /// </summary>
        static string Do(params string[] commands) { return string.Join("\n", commands.Select(Harness.Do)); }

        static string Import() { return Do("click " + Items + "File(Clone)", "click " + F + "Confirm/Buttons/Yes", "wait 1", "screen"); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_STORAGE", null);
            if (Directory.Exists(Storage)) Directory.Delete(Storage, true);
        }

        [Fact]
        public void AddSongIsFreeOnceThenPaidByVideoOrDiamonds()
        {
            Home(",\"diamonds\":100", "a/1.mp3", "a/2.mp3", "a/3.mp3");

            string log = Harness.Output(() =>
            {
                // Storage b holds no files here and is never created, so only Storage 0 is listed.
                Assert.DoesNotContain("Storage 1", Do("click Canvas/Home/SongList/AddSong/Diamonds", "screen"));
                Do("click " + Items + "Folder(Clone)");
                // The first import is free, so 100 diamonds stay; after it the free offer is gone.
                Assert.Contains("Diamonds: 100", Import());
                Assert.DoesNotContain("AddSong/Free: FREE", Do("screen"));
                Do("click Canvas/Home/SongList/AddSong/Diamonds");
                // The Diamonds button costs 50.
                Assert.Contains("Diamonds: 50", Import());
                Do("click Canvas/Home/SongList/AddSong/Video");
                // The video finishes later, so the test waits until the selector lists the file;
                // this import costs nothing.
                Harness.Until(() => Do("screen").Contains(Items + "File(Clone)"));
                Assert.Contains("Diamonds: 50", Import());
            });

            // The analytics events in the output give the three prices in order.
            Assert.Equal(new[] { "Free", "Diamond", "Video" }, Regex.Matches(log, @"CustomEvent LocalSong_Add {Type: (\w+)}").Select(m => m.Groups[1].Value));
            Assert.Equal(3, RemoteFilesData.instance.localSongList.Count);
        }

        [Fact]
        public void FileSelectorBrowsesTheStoragesAndRemembersTheFolder()
        {
            Home("", "a/Music/One.mp3", "a/Music/Added.mp3", "a/Music/Sub/Two.mp3", "b/Three,Four and a long tail.MP3");
            File.WriteAllText(Storage + "/a/Music/note.txt", "");
            // Added is already a local song, so the selector hides it; note.txt is not an mp3 and
            // is hidden too.
            RemoteFilesData.instance.AddSongLocal(new Item(Storage + "/a/Music/Added.mp3", "Added", 100, 0, 0, "OPEN", 0));

            // Two frames let the list build, and the storages are listed as Storage 0 and Storage
            // 1.
            Assert.Matches("Folder\\(Clone\\)/Title: Storage 0\n.*Folder\\(Clone\\)\\[1\\]/Title: Storage 1", Do("click Canvas/Home/SongList/AddSong/Video", "frames 2", "screen"));
            // Three folder clicks go into a, Music and Sub, and Up returns to Music.
            string music = Do("click " + Items + "Folder(Clone)", "click " + Items + "Folder(Clone)", "click " + Items + "Folder(Clone)", "click " + Items + "Up", "frames 2", "screen");
            Assert.Contains("Folder(Clone)/Title: Sub", music);
            Assert.Contains("File(Clone)/Title: One", music);
            Assert.DoesNotContain("Added", music);
            Assert.DoesNotContain("note", music);
            Assert.Contains("Title: Storage 1", Do("click " + Items + "Up", "frames 2", "screen"));
            // The second storage is opened and remembered when the selector is closed and
            // reopened.
            Do("click " + Items + "Folder(Clone)[1]", "click " + F + "Window/Close", "wait 1");

            // The reopened selector starts in b, where an uppercase .MP3 is listed, the comma
            // becomes a space and the long title is cut and ends in dots.
            Assert.Contains("File(Clone)/Title: Three Four and a long ...", Do("click Canvas/Home/SongList/AddSong/Video", "frames 2", "screen"));
            Do("click " + Items + "Up", "click " + Items + "Folder(Clone)");
            Directory.Delete(Storage + "/a/Music", true);
            // The folder is deleted after it was listed, so opening it fails with a message naming
            // the path.
            Assert.Contains("Message: Failed to load the folder: " + Storage + "/a/Music", Do("click " + Items + "Folder(Clone)", "screen"));
        }

        [Fact]
        public void WithoutAStorageASavedFolderThatIsGoneOpensAnEmptyList()
        {
            // No storage is set and the saved folder is gone, so the selector opens empty, throws
            // nothing and clears CurrentFolder.
            Harness.Home(Harness.Prefs("\"PlayCount\":3", "\"CurrentFolder\": \"/gone\""));
            Assert.Contains(F + "Window/Close", Do("click Canvas/Home/SongList/AddSong/Video", "frames 2", "screen"));
            Assert.Empty(Engine.exceptions);
            Assert.Equal("", PlayerPrefs.GetString("CurrentFolder"));
        }

        [Fact]
        public void ImportAsksFirstThenAddsTheSongThatPlaysLikeAnyOther()
        {
            Home("", "a/My-Song_One.mp3");
            string path = Storage + "/a/My-Song_One.mp3";

            Do("click Canvas/Home/SongList/AddSong/Video", "click " + Items + "Folder(Clone)", "click " + Items + "File(Clone)");
            // Dashes and underscores in the file name become spaces in the proposed title; No adds
            // nothing.
            Assert.Contains("import this song?\\n<color='#00E031'>My Song One</color>", Do("screen"));
            Do("click " + F + "Confirm/Buttons/No");
            Assert.Empty(RemoteFilesData.instance.localSongList);

            Assert.Contains("Content/Song0/Name: My Song One", Import());
            Assert.DoesNotContain(F, Do("screen"));
            // The csv stores path and name base64-encoded, followed by 100 and 0.
            Assert.Contains(Util.Base64Encode(path) + "," + Util.Base64Encode("My Song One") + ",100,0,", File.ReadAllText(Harness.Data + "/songlocal.csv"));
            Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
            Harness.Until(() => Engine.sceneName.StartsWith("Theme"));
            // Playing the song loads its file path into the spawner, and the audio SDK reports
            // ready.
            Assert.Equal(path, Spawner.s.song.path);
            Assert.True(SuperpoweredSDK.instance.IsReady());
        }

        [Fact]
        public void SongDetailsRemovesALocalSongWithItsBestScoreAndStars()
        {
            Home(",\"bestscore/m/a.mp3\":5,\"beststars/m/a.mp3\":2,\"bestscoreSong2.mp3\":7");
            RemoteFilesData.instance.AddSongLocal(new Item("/m/a.mp3", "A", 100, 0, 0, "OPEN", 0));
            SongList.instance.BuidListNew();
            Do("frames 1");

            Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Details", "click Canvas/SongDetails(Clone)/Window/Remove");

            Assert.Contains("Content/Song0/Name: Trap Hip Hop", Do("screen"));
            Assert.Empty(RemoteFilesData.instance.localSongList);
            // Only the header is left in the csv, and only the removed song's best and stars are
            // deleted; Song2's best stays.
            Assert.Equal("Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n", File.ReadAllText(Harness.Data + "/songlocal.csv"));
            Assert.False(PlayerPrefs.HasKey("bestscore/m/a.mp3") || PlayerPrefs.HasKey("beststars/m/a.mp3"));
            Assert.Equal(7, CoreData.GetBestScore("Song2.mp3"));
        }

        [Fact]
        public void InDebugModeAFoldersAddButtonAddsEveryMp3UnderIt()
        {
            Home(",\"IsDebug\":1", "a/One.mp3", "a/Sub/Two.mp3", "a/Sub/Deep/Three.mp3", "b/Four.mp3");
            RemoteFilesData.instance.AddSongLocal(new Item(Storage + "/a/One.mp3", "One", 100, 0, 0, "OPEN", 0));

            // One.mp3 is already local, so adding storage a adds Sub's two files, and storage b is
            // left untouched.
            Do("click Canvas/Home/SongList/AddSong/Video", "frames 2", "click " + Items + "Folder(Clone)/Add", "frames 2");

            Assert.Equal(new[] { "a/One.mp3", "a/Sub/Deep/Three.mp3", "a/Sub/Two.mp3" }, RemoteFilesData.instance.localSongList.Keys.Select(k => k.Substring(Storage.Length + 1)).OrderBy(k => k));
            // The three local songs come first, so the bundled first song moves to Song3.
            Assert.Contains("Content/Song3/Name: Trap Hip Hop", Do("screen"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void SongLocalCsvKeepsNamesWithCommasAndNonAscii()
        {
            Home();
            RemoteFilesData.instance.AddSongLocal(new Item("/m/a, é.mp3", "Hé, \"♪\"", 20, 0.5f, 0, "LOCK", 0));
            string csv = File.ReadAllText(Harness.Data + "/songlocal.csv");

            // A fresh device reads the saved csv back; the name keeps its comma and quotes and the
            // path keeps its comma and accent.
            Harness.Home(d => File.WriteAllText(d + "/songlocal.csv", csv));

            Item song = RemoteFilesData.instance.localSongList["/m/a, é.mp3"];
            // The read-back entry has bmp 100 and type OPEN, while 20 and LOCK were passed in.
            Assert.Equal(("Hé, \"♪\"", 100f, 0.5f, "OPEN"), (song.name, song.bmp, song.startTime, song.type));
        }
    }
}
