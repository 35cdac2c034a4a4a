/*
 * Tests of song download, storage and parsing. Home writes remote.json with Enable_MIDI plus extra
 * entries, points GAME_REMOTE_CONFIG at it and sets prefs with PlayCount 3 and Song2 OPEN before
 * the home screen. Download tests serve or fail the song from mirror lists in Songs_BPM_Path and
 * Songs_MIDI_Path and compare what ends up in Harness.Data. The later tests call the parsers
 * directly: ItemContainer JSON, CSVReader, NoteGeneration MIDI and SuperpoweredSDK.ParseBPM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Evvezo.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SongTests
    {
        /// <summary>
        /// Test files (songs/, StreamingAssets/) are read from the test assembly's directory.
        /// </summary>
        static readonly string Root = AppContext.BaseDirectory;
        /// <summary>
        /// The second entry in the list, Song1, is the one these tests treat as Song2.mp3.
        /// </summary>
        const string PlaySong2 = "click Canvas/Home/SongList/ScrollView/Content/Song1/Play";

        // A new device with these remote settings, Song2 unlocked, the tutorial done.
        static void Home(bool midi, string remote = "", string prefs = "", Action<string> prepare = null)
        {
            Harness.Home(d =>
            {
                // remote must begin with a comma, since it is appended inside the JSON object
                // after Enable_MIDI.
                File.WriteAllText(d + "/remote.json", "{\"Enable_MIDI\":" + (midi ? "true" : "false") + remote + "}");
                Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", d + "/remote.json");
                // prefs must also begin with a comma, since it is appended after PlayCount.
                Harness.Prefs("\"PlayCount\":3" + prefs, "\"Song2.mp3\":\"OPEN\"")(d);
                prepare?.Invoke(d);
            });
        }

        [Fact]
        public void DownloadShowsItsProgressOnTheLoadingScreen()
        {
            // A random port between 20000 and 59999.
            string url = "http://127.0.0.1:" + new System.Random().Next(20000, 60000) + "/";
            var http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            var rest = new ManualResetEventSlim();
            Task.Run(() =>
            {
                // Serves requests one at a time and closes each response once it is written.
                for (HttpListenerContext c; (c = http.GetContext()) != null; c.Response.Close())
                {
                    // The request path maps into songs/, so /Song2.mp3 reads Root +
                    // "songs/Song2.mp3".
                    byte[] data = File.ReadAllBytes(Root + "songs" + c.Request.Url.AbsolutePath);
                    // The full length is declared but only half is sent before blocking on rest,
                    // so the game shows exactly 50% until the test releases it. For 1001 bytes,
                    // 500 go first and 501 after.
                    c.Response.ContentLength64 = data.Length;
                    c.Response.OutputStream.Write(data, 0, data.Length / 2);
                    rest.Wait();
                    c.Response.OutputStream.Write(data, data.Length / 2, data.Length - data.Length / 2);
                }
            });
            try
            {
                // The local server is the first mirror, so the first try reaches it.
                Home(false, ",\"Songs_BPM_Path\":\"" + url + ",x,x\"");
                Harness.Do(PlaySong2);
                // The short sleep between screen reads gives the server thread time to write.
                Harness.Until(() => { Thread.Sleep(5); return Harness.Do("screen").Contains("Loading/Progress: 50%"); });
                rest.Set();
                Harness.Until(() => { Thread.Sleep(5); return Engine.sceneName == "Theme0"; });
            }
            finally { rest.Set(); http.Close(); }

            Assert.Equal(File.ReadAllBytes(Root + "songs/Song2.mp3"), File.ReadAllBytes(Harness.Data + "/Song2.mp3"));
        }

        // RemotePath: tries 0-1 on the first mirror, 2-3 on the second, 4-5 on the third, of the BPM or the MIDI paths.
        [Theory]
        [InlineData(false, "b")]
        [InlineData(true, "m")]
        public void FailedDownloadRetriesOverTheMirrorsThenShowsAnError(bool midi, string mirror)
        {
            Home(midi, ",\"Songs_BPM_Path\":\"file://b0/,file://b1/,file://b2/\",\"Songs_MIDI_Path\":\"file://m0/,file://m1/,file://m2/\"");

            string log = Harness.Output(() =>
            {
                Harness.Do(PlaySong2);
                Harness.Until(() => Harness.Do("screen").Contains("MessagePopup(Clone)/Window/Message: "));
            });

            // Each failure log gives the mirror name and retry count, e.g. "b0" and "1" join to
            // "b01".
            var tries = Regex.Matches(log, @"CustomEvent download_failed_new {url: file://(\w+)/Song2.mp3.*retry_times: (\d)}").Select(m => m.Groups[1].Value + m.Groups[2]);
            // Two tries per mirror, in order, with the retry count running on across mirrors.
            Assert.Equal(new[] { "00", "01", "12", "13", "24", "25" }.Select(t => mirror + t), tries);
            // The error message names the last mirror tried.
            Assert.Matches("Message: .*" + mirror + "2/Song2.mp3", Harness.Do("screen"));
            Assert.Equal("Home", Engine.sceneName);
        }

        [Theory]
        [InlineData(0, "songs/Song2.mp3")]
        [InlineData(1, "StreamingAssets/TrapHipHop.mp3")]
        public void NewerMp3VersionInTheCatalogueDownloadsTheSongAgain(int saved, string expected)
        {
            // A copy of the bundled song stands in as Song2.mp3 with saved version 0 or 1.
            Home(false, "", ",\"versionSong2.mp3\":" + saved, d => File.Copy(Root + "StreamingAssets/TrapHipHop.mp3", d + "/Song2.mp3"));

            Harness.Do(PlaySong2);
            Harness.Until(() => Engine.sceneName == "Theme0");

            // With saved version 0 the catalogue's version 1 is newer, so the real Song2 is
            // downloaded over the copy; with 1 the copy is kept. Either way the saved version ends
            // at 1.
            Assert.Equal(File.ReadAllBytes(Root + expected), File.ReadAllBytes(Harness.Data + "/Song2.mp3"));
            Assert.Equal(1, PlayerPrefs.GetInt("versionSong2.mp3"));
        }

        // No server holds it: the bundled song is copied, from 30s/ or 60s/ when the MIDI path names them.
        [Theory]
        [InlineData(false, "file://none/")]
        [InlineData(true, "file://none/MIDI_30s/")]
        [InlineData(true, "file://none/MIDI_60s/")]
        public void BundledSongIsCopiedFromTheStreamingAssets(bool midi, string mirrors)
        {
            // The mirrors point nowhere, so the song has to come from the bundled files.
            Home(midi, ",\"Songs_BPM_Path\":\"" + mirrors + "\",\"Songs_MIDI_Path\":\"" + mirrors + "\"");

            Harness.Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");

            Assert.True(File.Exists(Harness.Data + "/TrapHipHop.mp3"));
            // The .bin note file is copied only in MIDI mode.
            Assert.Equal(midi, File.Exists(Harness.Data + "/TrapHipHop.bin"));
            Assert.True(SuperpoweredSDK.instance.IsReady());
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void NotesLoadAndTheMusicPlaysOnTheChosenPlayer(int superpowered, int music)
        {
            Home(true, "", ",\"IsSuperpowered\":" + superpowered + ",\"music\":" + music);
            Harness.Do(PlaySong2);
            Harness.Until(() => Engine.sceneName == "Theme0");
            // The MIDI notes for this 30 s song number 54.
            Assert.Equal(54, RemoteFilesData.instance.noteDatas.Count);
            Assert.Equal(30, SuperpoweredSDK.instance.musicLength, 0.1f);

            Harness.Do("down 360 600");
            Harness.Do("wait 1");
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
            // The Unity AudioSource plays only when Superpowered is off.
            Assert.Equal(superpowered == 0, SuperpoweredSDK.instance.GetComponent<AudioSource>().isPlaying);
            Assert.InRange(SuperpoweredSDK.instance.GetPosition(), 0.9f, 1.1f);
            // The volume follows the music pref, 1 or 0, during and after the run.
            Assert.Equal(music, SuperpoweredSDK.instance.GetVolume());

            Harness.Until(() => UIController.ui.gameover.activeSelf);
            Harness.Do("wait 1");
            Assert.False(SuperpoweredSDK.instance.IsPlaying());
            Assert.Equal(music, SuperpoweredSDK.instance.GetVolume());
        }

        [Fact]
        public void ItemContainerRoundTripsASongList()
        {
            // The name holds a comma, quotes and a non-ASCII letter so the round trip covers
            // escaping.
            var songs = new Dictionary<string, Item> { { "a", new Item("a", "A, \"é\"", 120.5f, 0.25f, 50, "LOCK", 2) } };

            Item a = ItemContainer.JsonDecode(ItemContainer.JsonEncode(songs))["a"];
            Assert.Equal(("A, \"é\"", 120.5f, 0.25f, 50, "LOCK", 2), (a.name, a.bmp, a.startTime, a.diamonds, a.type, a.version));
        }

        [Fact]
        public void CsvQuotedFieldsKeepCommasAndQuotesEmptyOnesTheirColumn()
        {
            // The header order differs from the fields, the key comes from the Path column,
            // doubled quotes become one quote, and the empty Diamonds field keeps the later
            // columns in place.
            Dictionary<string, Item> songs = CSVReader.GetConfig("Type,MP3 version,Diamonds,Name,Path,StartTime,BMP\r\nLOCK,2,,\"Hi, \"\"You\"\"\",\"a,1.mp3\",0.5,90\r\n");

            Item a = songs["a,1.mp3"];
            Assert.Equal(("Hi, \"You\"", 0.5f, "LOCK", 2), (a.name, a.startTime, a.type, a.version));
        }

        // A MIDI file left by MIDI mode goes with its song when MIDI is off.
        [Theory]
        [InlineData(false, "Song2.mp3", 1, false, FILE_DATA_STATUS.READY)]
        [InlineData(false, "Song2.mp3", 0, true, FILE_DATA_STATUS.NEED_UPDATE)]
        [InlineData(false, "Song2.mp3,Song2.bin", 1, true, FILE_DATA_STATUS.NONE)]
        [InlineData(true, "Song2.mp3", 1, true, FILE_DATA_STATUS.NONE)]
        public void IsNewDataTellsWhatMustBeDownloaded(bool midi, string files, int saved, bool isNew, FILE_DATA_STATUS status)
        {
            Home(midi, "", ",\"versionSong2.mp3\":" + saved);
            // Each listed file is created with dummy content.
            foreach (string f in files.Split(',')) File.WriteAllText(Harness.Data + "/" + f, "x");

            // Saved version 1 with just the mp3 needs nothing; version 0 needs an update. MIDI
            // mode without a .bin, or a .bin left with MIDI off, gives NONE.
            Assert.Equal(isNew, RemoteFilesData.instance.IsNewData("Song2.mp3"));
            Assert.Equal(status, RemoteFilesData.instance.currentFileStatus);
            // The mp3 is removed only in the case where a .bin sits beside it with MIDI off.
            Assert.Equal(!files.Contains(".bin"), File.Exists(Harness.Data + "/Song2.mp3"));
        }

        [Fact]
        public void MidiNotesBecomeTimesThroughTempoChanges()
        {
            // 480 ticks a beat; 120 bpm, then 240 bpm from tick 960; two notes at tick 0 make one; velocity 0 is a note off.
            byte[] midi = { 77, 84, 104, 100, 0, 0, 0, 6, 0, 0, 0, 1, 1, 0xE0, 77, 84, 114, 107, 0, 0, 0, 45,
                0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20, 0, 0x90, 60, 100, 0, 0x90, 64, 100, 0x83, 0x60, 0x90, 62, 100, 0x83, 0x60, 0x90, 62, 0,
                0, 0xFF, 0x51, 3, 0x03, 0xD0, 0x90, 0, 0x90, 65, 100, 0x83, 0x60, 0x90, 67, 100, 0, 0xFF, 0x2F, 0 };
            List<NoteData> notes = null;

            // The notes arrive through the callback before the assertions; the error callback
            // throws, so a parse failure fails the test.
            NoteGeneration.LoadFileContent(midi, Difficulty.Easy, n => notes = n, e => throw new Exception(e));

            // A 480-tick beat is 0.5 s at 120 bpm and 0.25 s at 240 bpm, so the gaps shrink from
            // 0.5 to 0.25 after the tempo change.
            Assert.Equal(new[] { 0f, 0.5f, 1f, 1.25f }, notes.Select(n => (float)Math.Round(n.timeAppear, 4)));
            Assert.Equal(new[] { 60, 62, 65, 67 }, notes.Select(n => n.nodeID));
        }

        [Theory]
        [InlineData("120|0", 120, 0.4175f)]
        [InlineData("120|500", 120, 0.4175f)]
        [InlineData("90", 90, 0)]
        [InlineData(null, 100, 0)]
        [InlineData("none", 100, 0)]
        public void ParseBpmReadsTheTempoAndTheFirstBeatWithinABar(string answer, float bpm, float firstBeat)
        {
            float[] result = new SuperpoweredSDK().ParseBPM(answer);

            // "120|0" and "120|500" give the same first beat. A tempo with no "|" part gives 0,
            // and null or unparsable text falls back to 100 bpm and 0.
            Assert.Equal(bpm, result[0]);
            Assert.Equal(firstBeat, result[1], 0.0001f);
        }
    }
}
