/*
 * Gameplay tests that play song 0 from Home through Harness input commands (down, move, up, tap,
 * frames, wait) and then inspect GameController, Spawner and Ball. Run.Song optionally writes
 * prefs and a config.json that GAME_REMOTE_CONFIG points to, clicks Play and waits for scene
 * Theme0 plus one frame. Run.Steer keeps a held finger over each coming tile until a score is
 * reached. Several tests reach private Spawner members by reflection to set counters, call
 * GetMapPositions or rerun Awake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evvezo.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A run of the open song, as a user plays it from Home.
    static class Run
    {
        /// <summary>
        /// Remote config JSON that turns MIDI mode on; passed as Song's config argument.
        /// </summary>
        public const string Midi = "{\"Enable_MIDI\": true}";

        public static void Song(string prefs = null, string config = null)
        {
            Harness.Home(d =>
            {
                // Prefs returns an action that is applied to the data directory d.
                if (prefs != null) Harness.Prefs(prefs)(d);
                if (config == null) return;
                // The config goes into the data directory and the environment variable points the
                // game at it, both inside the callback Home runs.
                File.WriteAllText(Path.Combine(d, "config.json"), config);
                Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.Combine(d, "config.json"));
            });
            Harness.Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            // One frame after the scene loads, before tests touch Spawner and Ball.
            Harness.Do("frames 1");
        }

        // Holds the finger and drags the ball over each coming tile (offset from its centre): FingerSpeed 8 on 720 pixels is 90 a unit.
        public static void Steer(int score, float offset = 0)
        {
            Harness.Do("down 360 600");
            while (GameController.controller.score < score)
            {
                // Checking the run is live on every step makes a miss fail the test; otherwise the
                // score would stop rising and the loop would never end.
                Assert.Equal(GameStatus.LIVE, GameController.controller.game);
                float z = Ball.b.transCache.position.z;
                // The 0.1 tolerance keeps the tile the ball is over in the choice, so the nearest
                // tile at or ahead of the ball is the target.
                Platform next = Spawner.s.blockList.Where(p => p.transform.position.z > z - 0.1f).OrderBy(p => p.transform.position.z).First();
                // Worked example: a tile at x 1.2 with offset 0 gives 360 + 1.2 × 90 = 468 pixels;
                // offset 0.6 on a centred tile gives 414.
                Harness.Do("move " + (360 + (next.transform.position.x + offset) * 90) + " 600");
            }
        }

        public static T Field<T>(object o, string name)
        {
            // GetField returns null for a wrong name or a public field, so the GetValue call then
            // throws.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }

    public class PlayTests
    {
        [Theory]
        [InlineData(null, 8f)]
        [InlineData(Run.Midi, 4.8f)]
        public void SteeredRunScoresEachLandingUntilAMissEndsIt(string config, float span)
        {
            Run.Song(null, config);
            List<Platform> tiles = Spawner.s.blockList;
            // The first three tiles sit on the centre line; their z spacing is 8 without MIDI and
            // 4.8 with it.
            Assert.All(tiles.Take(3), t => Assert.Equal(0f, t.transform.position.x));
            Assert.Equal(span, tiles[1].transform.position.z - tiles[0].transform.position.z, 3);

            Run.Steer(6);
            Assert.Contains("Canvas/TopBar/Score: 6", Harness.Do("screen"));
            // Moving to the left edge puts the ball off every tile, so the run ends and the
            // continue screen opens.
            Harness.Do("move 0 600");
            Harness.Until(() => GameController.controller.game != GameStatus.LIVE);
            Assert.True(UIController.ui.continueui.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TutorialPausesWhenTheFingerLiftsAndATapResumes()
        {
            Run.Song();
            Harness.Do("down 360 600");
            Harness.Do("frames 20");
            // Lifting the finger during the tutorial run stops time and shows the pause screen;
            // pressing again hides it and the music plays.
            Harness.Do("up");
            Assert.Equal(0, Time.timeScale);
            Assert.True(UIController.ui.pauseui.gameObject.activeSelf);

            Harness.Do("down 360 600");
            Assert.False(UIController.ui.pauseui.gameObject.activeSelf);
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
            Harness.Until(() => GameController.controller.score == 1);
        }

        // A start time plus latency below zero is a lead-in: the music waits that long.
        [Fact]
        public void NegativeLatencyDelaysTheMusicByItsLeadIn()
        {
            // With latency -0.5 the music is still silent 0.3 s after the press and playing by 0.6
            // s.
            Run.Song(null, "{\"FixLatency\": -0.5}");
            Harness.Do("down 360 600");
            Harness.Do("wait 0.3");
            Assert.False(SuperpoweredSDK.instance.IsPlaying());
            Harness.Do("wait 0.3");
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
        }

        [Fact]
        public void AutoPlayLandsOnTheCentreOfEachTile()
        {
            // IsDebug and isAutoPlay make the ball steer itself; PlayCount 1 is passed along with
            // them.
            Run.Song("\"IsDebug\": 1, \"isAutoPlay\": 1, \"PlayCount\": 1");
            Harness.Do("tap 360 600");
            // Stopping also on the end of the run lets the assertion report a failure instead of
            // waiting forever.
            Harness.Until(() => GameController.controller.score == 12 || GameController.controller.game != GameStatus.LIVE);
            // All 12 landings must be perfect, so perfectCountMax equals the score.
            Assert.Equal(12, GameController.controller.perfectCountMax);
        }

        // A jump lasts 0.5 s and the next is accepted within 0.8..1.2 of it; a ball that doesn't fall makes no landing of its own.
        [Theory]
        [InlineData(0, true, false)]
        [InlineData(20, true, false)]
        [InlineData(27, true, true)]
        [InlineData(40, false, false)]
        public void JumpIsAcceptedOnlyNearItsBeat(int frames, bool falling, bool accepted)
        {
            Run.Song();
            Harness.Do("down 360 600");
            // Turning gravity off keeps the ball from falling, so it makes no landing of its own.
            Ball.b.rb.useGravity = falling;
            Harness.Do("frames " + frames);
            Assert.Equal(accepted, Ball.b.Jump());
        }

        [Theory]
        [InlineData(0f, 2.8f)]
        [InlineData(0.6f, 1.2f)]
        public void PerfectAndBadStreaksResizeTilesWithinBounds(float offset, float size)
        {
            Run.Song();
            // Offset 0 lands every tile at its centre, so all 20 are perfect and tiles grow to
            // 2.8; offset 0.6 (54 pixels off) gives no perfects and tiles shrink to 1.2.
            Run.Steer(20, offset);
            Assert.Equal(size, Spawner.s.blockScaleCurrent.x, 3);
            Assert.Equal(offset == 0 ? 20 : 0, GameController.controller.perfectCountMax);
        }

        [Theory]
        [InlineData(0, GAME_PLAY.NORMAL, new[] { 0, 1, 1.2f, 1.4f, 1.6f, 1.8f, 2 })]
        [InlineData(20, GAME_PLAY.NORMAL, new[] { 0, 1, 1.4f, 1.8f, 2.2f, 2.6f, 3 })]
        [InlineData(70, GAME_PLAY.NORMAL, new[] { 0, 1, 1.8f, 2.6f, 3.4f, 4.2f, 5 })]
        [InlineData(20, GAME_PLAY.GRID2, new[] { -3.1f, 0, 3.1f })]
        [InlineData(40, GAME_PLAY.GRID3, new[] { -4f, 0, 4f })]
        public void MapPositionsWidenByIntervalAndGridsUseThreeLanes(int spawned, GAME_PLAY play, float[] expected)
        {
            Run.Song();
            // spawnCount stands for how many tiles have been spawned; the expected positions widen
            // with it.
            typeof(Spawner).GetField("spawnCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Spawner.s, spawned);
            typeof(Spawner).GetField("gamePlay", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Spawner.s, play);
            float[] map = (float[])typeof(Spawner).GetMethod("GetMapPositions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Spawner.s, null);
            // With NORMAL the step after 0 and 1 is 0.2 at 0 spawned, 0.4 at 20 and 0.8 at 70; the
            // grids give three lanes at ±3.1 or ±4. Only the first expected.Length values are
            // compared, each rounded to 2 decimals.
            Assert.Equal(expected, map.Take(expected.Length).Select(x => (float)Math.Round(x, 2)));
        }

        [Theory]
        [InlineData(null, new[] { 16, 32, 48, 64 }, new[] { 26, 52, 80 })]
        [InlineData(Run.Midi, new[] { 15, 30, 46, 61 }, new[] { 25, 50, 76 })]
        public void MarkersAndStarsSitAtTheirShareOfTheSong(string config, int[] percents, int[] stars)
        {
            // A saved best score of 30 for song 0's file sets the high-score trigger; the config
            // switches MIDI on or off.
            Run.Song("\"bestscoreTrapHipHop.mp3\": 30", config);
            // The percent markers and star triggers shift slightly in MIDI mode: 16, 32, 48, 64
            // become 15, 30, 46, 61.
            Assert.Equal(percents, Run.Field<List<int>>(Spawner.s, "percentTrigger"));
            Assert.Equal(stars, Run.Field<List<int>>(Spawner.s, "starsTrigger"));
            Assert.Equal(30, Run.Field<int>(Spawner.s, "highScoreTrigger"));
        }

        [Theory]
        [InlineData(new[] { 1f, 1.1f, 1.5f, 2f }, new[] { 0.5f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f })]
        [InlineData(new[] { 0.4f, 0.9f, 1f, 1.4f }, new[] { 0.4f, 0.9f, 1.4f, 1.9f, 2.4f, 2.9f })]
        public void SpawnerThinsNotesAndAddsALeadInAndThreeTailNotes(float[] notes, float[] expected)
        {
            Run.Song(null, Run.Midi);
            // Replaces the loaded notes and reruns Awake so the spawner processes them from
            // scratch.
            RemoteFilesData.instance.noteDatas = notes.Select(t => new NoteData { timeAppear = t, nodeID = 60 }).ToList();
            typeof(Spawner).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Spawner.s, null);
            List<NoteData> result = RemoteFilesData.instance.noteDatas;
            // A note within 0.1 s of the one before is dropped (1.1 after 1, 1 after 0.9). A
            // lead-in 0.5 s before the first note is added only in the first case, where the first
            // note is at 1. Three tail notes follow 0.5 s apart, e.g. 2.5, 3, 3.5 after a last
            // note at 2.
            Assert.Equal(expected, result.Select(n => (float)Math.Round(n.timeAppear, 2)));
            // The lead-in, when present, has nodeID -1, like the tail notes.
            Assert.Equal(expected.Length == 7, result[0].nodeID == -1);
            Assert.All(result.Skip(result.Count - 3), n => Assert.Equal(-1, n.nodeID));
        }
    }
}
