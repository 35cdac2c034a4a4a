/*
 * Checks analytics and remote configuration. Startup should use server values when Firebase is
 * available and built-in defaults when it fails. Events should be sent through the SDKs, or only
 * printed on admin devices, and should wait in a queue until Firebase is ready. The tests also
 * cover session counting and foreground time, stepped AppsFlyer ad counters, level-up and
 * video-level events, and push-click logging. SDK calls show up as console lines, so most checks
 * search the text captured by Harness.Output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Firebase;
using Firebase.Messaging;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AnalyticsTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartUpTakesTheServerSettingsOrTheDefaultsWhenFirebaseFails(bool available)
        {
            // The status is set before the launch reads it. The finally restores Available so
            // later tests start with Firebase working even if this launch throws.
            FirebaseApp.dependencyStatus = available ? DependencyStatus.Available : DependencyStatus.UnavailableOther;
            string output;
            try
            {
                output = Harness.Output(() => Harness.Home(d =>
                {
                    // The file holds a number, a float and a bool written as strings, a valid
                    // range "2:6" and a range "2:x" that cannot be parsed.
                    File.WriteAllText(Path.Combine(d, "rc.json"), "{\"Price_Ball\":250,\"Block_Span\":\"7.5\",\"LuckySpin_DecreaseProbability\":\"false\",\"Distance_MinMax1\":\"2:6\",\"Distance_MinMax2\":\"2:x\"}");
                    Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.Combine(d, "rc.json"));
                }));
            }
            finally { FirebaseApp.dependencyStatus = DependencyStatus.Available; }

            Assert.Equal(available ? FirebaseSDK.FirebaseStatus.READY : FirebaseSDK.FirebaseStatus.FAILED, FirebaseSDK.firebaseStatus);
            Assert.Equal(available, FirebaseSDK.instance.db != null && FirebaseSDK.instance.auth != null);
            Assert.Equal(available, output.Contains("AppsFlyer.updateServerUninstallToken "));
            // Without Firebase the file is ignored, so the ball price falls back to 100, the span
            // to 8, the lucky-spin flag to true and the ranges to [1,2] and [1,3].
            Assert.Contains("Canvas/Home/BallList/Balls/Ball1/State: " + (available ? 250 : 100), Harness.Do("screen"));
            Assert.Equal(available ? 7.5f : 8f, RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span));
            Assert.Equal(!available, RemoteCfg.GetBool(RemoteCfg.Key.LuckySpin_DecreaseProbability));
            Assert.Equal(available ? new[] { 2f, 6f } : new[] { 1f, 2f }, RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax1, ':', null));
            // When the file's "2:x" is read and fails to parse, the caller's fallback [1,9] is
            // returned instead of the built-in default.
            Assert.Equal(available ? new[] { 1f, 9f } : new[] { 1f, 3f }, RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax2, ':', new[] { 1f, 9f }));
            // Reborn_MaxReborn is absent from the file, so it reads its default of 2 either way.
            Assert.Equal(2, RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MaxReborn));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EventsAreSentOrOnlyPrintedOnAdminDevices(bool admin)
        {
            Harness.Home(Harness.Prefs("\"IsAdmin\":" + (admin ? 1 : 0)));
            string output = Harness.Output(() =>
            {
                Harness.Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
                Harness.Until(() => Engine.sceneName == "Theme0" && GameController.controller != null);
                Harness.Do("frames 2");
            });

            // Ordinary devices call Unity Analytics and FirebaseAnalytics. Admin devices print
            // "FirebaseEvent:" lines instead.
            Assert.Equal(!admin, output.Contains("Analytics.CustomEvent song_start {song_id: TrapHipHop.mp3, item_name: Trap Hip Hop, song_unlock: OPEN}"));
            Assert.Equal(!admin, output.Contains("FirebaseAnalytics.LogEvent tutorial_start {}"));
            Assert.Equal(admin, output.Contains("FirebaseEvent: song_start{  song_id : \"TrapHipHop.mp3\";"));
            Assert.Equal(admin, output.Contains("FirebaseEvent: tutorial_start"));
        }

        [Fact]
        public void EventsWaitInOrderUntilFirebaseIsReady()
        {
            Harness.Home();
            // Status is forced back to INIT after startup so new events must queue.
            FirebaseSDK.firebaseStatus = FirebaseSDK.FirebaseStatus.INIT;
            string waiting = Harness.Output(() => { AnalyticHelper.NeedMore("a"); AnalyticHelper.NeedMore("b"); });
            // The Unity Analytics event goes out at once while the Firebase one waits.
            Assert.Contains("Analytics.CustomEvent needmore {name: b}", waiting);
            Assert.DoesNotContain("FirebaseAnalytics", waiting);

            FirebaseSDK.firebaseStatus = FirebaseSDK.FirebaseStatus.READY;
            string sent = Harness.Output(() => AnalyticHelper.NeedMore("c"));
            // The first event after READY flushes a, then b, then c in order and empties the
            // queue. [^$]* spans everything between them.
            Assert.Matches("LogEvent needmore {name: a}[^$]*LogEvent needmore {name: b}[^$]*LogEvent needmore {name: c}", sent);
            Assert.Empty(AnalyticHelper.queueData);
        }

        /// <summary>
        /// No stored session gives ID 1 and new_firstopen. Stored 1 gives 2 and new_session_2.
        /// Stored 10 gives 11 and new_session_N.
        /// </summary>
        [Theory]
        [InlineData(null, "new_firstopen", "new_session")]
        [InlineData(1, "new_session_2", "new_firstopen")]
        [InlineData(10, "new_session_N", "new_lvup")]
        public void LaunchCountsTheSession(int? stored, string sent, string notSent)
        {
            string output = Harness.Output(() => Harness.Home(Harness.Prefs(stored == null ? "" : "\"Session_ID\":" + stored)));

            Assert.Equal((stored ?? 0) + 1, PlayerPrefs.GetInt("Session_ID"));
            Assert.Contains("AppsFlyer.trackRichEvent " + sent + " ", output);
            Assert.DoesNotContain(notSent, output);
        }

        [Theory]
        [InlineData(29, 1)]
        [InlineData(31, 2)]
        public void ForegroundTimeAddsUpAndHalfAnHourAwayStartsANewSession(int minutesAway, int session)
        {
            Harness.Home();
            // Pausing stores the time in the foreground, under a minute since launch.
            Harness.Do("pause");
            float first = PlayerPrefs.GetFloat("Session_Duration");
            Assert.InRange(first, 0f, 60f);
            // Moving the last active time back decides the case: 29 minutes keeps session 1 and 31
            // starts session 2.
            AnalyticHelper.instance.lastActiveTime = DateTime.Now.AddMinutes(-minutesAway);
            Harness.Do("resume");
            Assert.Equal(session, PlayerPrefs.GetInt("Session_ID"));

            AnalyticHelper.instance.startActiveTime = DateTime.Now.AddMinutes(-5);
            Harness.Do("pause");
            // The start was moved 5 minutes back, so this pause adds about 300 s. In session 1
            // that adds to the first value. A new session starts from zero, so its duration is
            // compared alone.
            Assert.InRange(PlayerPrefs.GetFloat("Session_Duration") - (session == 1 ? first : 0), 299.9f, 301f);
        }

        /// <summary>
        /// Counts before one more event: 0 gives suffix 1 and 4 gives 5. At 5 the video sends _10
        /// while the banner already sends _N. At 15 both send _N.
        /// </summary>
        [Theory]
        [InlineData(0, "1", "1")]
        [InlineData(4, "5", "5")]
        [InlineData(5, "10", "N")]
        [InlineData(15, "N", "N")]
        public void AdCountsAreSentInSteps(int before, string video, string banner)
        {
            Harness.Home(Harness.Prefs("\"COUNT_rv_finish\":" + before + ",\"COUNT_banner_ad_click\":" + before));
            string output = Harness.Output(() =>
            {
                AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.rv_finish);
                AppsFlyerInit.TrackAdBanner(AppsFlyerInit.KEY.banner_ad_click);
            });

            Assert.Contains("AppsFlyer.trackRichEvent rv_finish_" + video + " ", output);
            Assert.Contains("AppsFlyer.trackRichEvent banner_ad_click_" + banner + " ", output);
        }

        /// <summary>
        /// Rows: 5 opened of 5 sends new_lvup_4, 19 of 20 sends maxminus2 and 21 of 20 sends max.
        /// 15 of 20 sends nothing.
        /// </summary>
        [Theory]
        [InlineData(5, 5, "new_lvup_4")]
        [InlineData(19, 20, "new_lvup_maxminus2")]
        [InlineData(21, 20, "new_lvup_max")]
        [InlineData(15, 20, null)]
        public void LevelUpIsSentUpToTenThenNearAndAtTheEnd(int opened, int songs, string sent)
        {
            Harness.Home(Harness.Prefs("\"opened_song_total\":" + opened));
            // The catalogue is replaced so its size is exactly the row's song count.
            RemoteFilesData.instance.songList = new Dictionary<string, Item>();
            for (int i = 0; i < songs; i++) RemoteFilesData.instance.songList["s" + i] = new Item();

            string output = Harness.Output(AppsFlyerInit.TrackLvl);

            if (sent == null) Assert.DoesNotContain("new_lvup", output);
            else Assert.Contains("AppsFlyer.trackRichEvent " + sent + " ", output);
        }

        [Theory]
        [InlineData("VIDEO", null, true)]
        [InlineData("PUSH", "OPEN", true)]
        [InlineData("PUSH", null, false)]
        [InlineData("OPEN", null, false)]
        public void VideoAndOpenedPushSongsCountAsVideoLevels(string type, string state, bool sent)
        {
            // The song's unlock state is saved as a string pref keyed by its path.
            Harness.Home(Harness.Prefs("", state == null ? "" : "\"p.mp3\":\"" + state + "\""));
            string output = Harness.Output(() => AnalyticHelper.Song(SONG_STATUS.song_start, new Item("p.mp3", "P", 100, 0, 0, type, 0)));

            // VIDEO songs always count, while PUSH songs count only once saved as OPEN.
            Assert.Equal(sent, output.Contains("AppsFlyer.trackRichEvent lv_video "));
        }

        [Fact]
        public void PushMessageLogsItsId()
        {
            Harness.Home();
            // Delivering a push with id msg-7 must log a Notifications_Click event carrying that
            // id.
            Assert.Contains("Analytics.CustomEvent Notifications_Click {ID: msg-7}", Harness.Output(() => FirebaseMessaging.Deliver("msg-7")));
        }
    }
}
