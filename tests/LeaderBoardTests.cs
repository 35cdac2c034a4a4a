/*
 * Exercises Facebook login, the friends and global leaderboards, and the cloud backup through
 * firebase-db.json in the data folder, which the tests both seed and read back. Device builds a
 * launch from int prefs and the database's top-level members. Login opens the board and waits
 * until the friends are loaded. Server and Me walk the JSON by slash paths, with Me under the
 * signed-in user's node. Rows and MyRow turn the board into text, and restore tests copy one
 * device's database into a fresh device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Facebook login, the leaderboards and the cloud save, on the database file in the data folder.
    public class LeaderBoardTests
    {
        /// <summary>
        /// Two friends linked by id to user nodes with names and scores; only the first has a
        /// TrapHipHop score, so the per-song friend list leaves the second out.
        /// </summary>
        const string Friends = "\"Links\":{\"10000000000000002\":\"sam\",\"10000000000000003\":\"jo\"},\"Users\":{"
            + "\"sam\":{\"name\":\"Sam Lee\",\"score\":{\"Total\":50,\"TrapHipHop\":50}},\"jo\":{\"name\":\"Jo Park\",\"score\":{\"Total\":1}}}";

        // A device with these int PlayerPrefs and this server tree.
        static Action<string> Device(string ints, string db = "")
        {
            return data =>
            {
                Harness.Prefs(ints)(data);
                // db holds the members of the JSON object, and wrapping it in braces lets callers
                // pass a list of members, or nothing for an empty database.
                File.WriteAllText(Path.Combine(data, "firebase-db.json"), "{" + db + "}");
            };
        }

        static string Do(string command) { return Harness.Do(command); }

        static void Login(string button = "Canvas/LeaderBoard/FacebookLogin")
        {
            Do("click Canvas/Home/LeaderBoard");
            Do("click " + button);
            // Login and friend loading finish after the click, so the helper waits on
            // loadedFriend.
            Harness.Until(() => CoreUser.instance.loadedFriend);
        }

        static JsonNode Server(string path = "")
        {
            JsonNode node = JsonNode.Parse(File.ReadAllText(Path.Combine(Harness.Data, "firebase-db.json")));
            // Empty segments are dropped, so Server() returns the root; a missing key gives null
            // at that step.
            foreach (string key in path.Split('/', StringSplitOptions.RemoveEmptyEntries)) node = node[key];
            return node;
        }

        static JsonNode Me(string path) { return Server("Users/" + CoreUser.instance.user.auId + "/" + path); }

        // The board's rows in order: the medal (or rank), the name and the score.
        static List<string> Rows()
        {
            // Only active Item(Clone) rows count, in child order. A row with no rank text shows
            // its medal sprite name instead, such as TotalRank1.
            return BoardManager.instance.container.Cast<Transform>().Where(t => t.name == "Item(Clone)" && t.gameObject.activeSelf)
                .Select(t => t.GetComponent<BoardItem>())
                .Select(b => (b.rankText.text == "" ? b.rankBg.sprite.name : b.rankText.text) + " " + b.nameText.text + " " + b.scoreText.text).ToList();
        }

        static string MyRow() { return BoardManager.instance.boardItemMe.rankText.text + " " + BoardManager.instance.boardItemMe.scoreText.text; }

        [Fact]
        public void LoginSavesANewUserAndRestoresItOnAnotherDevice()
        {
            Harness.Home(Device("\"bestscoreTrapHipHop.mp3\":7,\"diamonds\":40,\"retry\":3"));
            Do("click Canvas/Home/Achievements");
            Login("Canvas/Achievements/ScrollView/Content/Item(Clone)/Status");
            // Logging in from an achievement item raises the diamonds from 40 to 90.
            Assert.Equal(90, CoreData.instance.GetDiamonds());
            // Login uploads the best of 7, the Links entry for the player's id, the total, the
            // date and gameData with the saved prefs.
            Assert.Equal(7, (int)Server("LeaderBoards/TrapHipHop/" + CoreUser.instance.user.auId));
            Assert.Equal(CoreUser.instance.user.auId, (string)Server("Links/10000000000000001"));
            Assert.Equal(7, (int)Me("score/Total"));
            Assert.NotNull(Me("lastDate"));
            Assert.Contains("\"retry\":3", (string)Me("gameData"));
            string server = File.ReadAllText(Path.Combine(Harness.Data, "firebase-db.json"));

            // The database is passed without its outer braces, since Device adds them back. The
            // new device has no prefs, and login restores 40 diamonds and the best of 7.
            Harness.Home(Device("", server.Substring(1, server.Length - 2)));
            Login();
            Assert.Equal(40, CoreData.instance.GetDiamonds());
            Do("click Canvas/LeaderBoard/Close");
            string screen = Do("screen");
            Assert.Contains("Canvas/TopBar/Diamonds: 40", screen);
            Assert.Contains("Song0/Best: Best: 7", screen);
        }

        // Backed up before scoring on the bundled song: its saved type is empty in the backup.
        [Fact]
        public void RestoringANewPlayersBackupReachesHomeWithItsDiamondsAndBests()
        {
            Harness.Home(Device("\"diamonds\":40"));
            Login();
            // The score on Song2 is reported after the backup, and on the new device it shows as
            // Song1's best once a restart brings Home back.
            CoreUser.instance.ReportScore(8, "Song2.mp3");
            string server = File.ReadAllText(Path.Combine(Harness.Data, "firebase-db.json"));

            Harness.Home(Device("", server.Substring(1, server.Length - 2)));
            Login();
            Harness.Restart();
            string screen = Do("screen");
            Assert.Contains("Canvas/TopBar/Diamonds: 40", screen);
            Assert.Contains("Song1/Best: Best: 8", screen);
        }

        [Fact]
        public void ASignedInPlayerIsStillSignedInAfterARestart()
        {
            Harness.Home(Device(""));
            Login();
            // The best is written after login, and after the restart the player, still signed in,
            // sends it to the server.
            PlayerPrefs.SetInt("bestscoreTrapHipHop.mp3", 9);
            Harness.Restart();
            Assert.Equal(9, (int)Me("score/TrapHipHop"));
        }

        // I never played the song: its global board is empty, or holds another player alone.
        [Theory]
        [InlineData("")]
        [InlineData("\"p\":5")]
        public void UnplayedSongsGlobalBoardLoadsAndIsNotMineToTop(string entries)
        {
            // Only Song2's board exists, either empty or holding one other player at 5; Song1 in
            // the home list opens it.
            Harness.Home(Device("", "\"LeaderBoards\":{\"Song2\":{" + entries + "}}"));
            Login();
            Do("click Canvas/LeaderBoard/Close");
            Do("click Canvas/Home/SongList/ScrollView/Content/Song1/Board");
            Do("click Canvas/LeaderBoard/Global");
            Assert.False(BoardManager.instance.loading.activeSelf);
            Assert.Equal(entries.Length > 0 ? 1 : 0, Rows().Count);
            // Having no score, the player is not marked as top 1.
            Assert.Equal(0, PlayerPrefs.GetInt("istop1"));
        }

        // The server cannot be read: the global board stops loading, and a first login tries its restore again at the next start.
        [Fact]
        public void AFailedServerReadEndsTheLoadingAndIsRetriedAtTheNextStart()
        {
            Harness.Home(Device("\"diamonds\":40"));
            Login();
            string server = File.ReadAllText(Path.Combine(Harness.Data, "firebase-db.json"));
            // The unreadable file makes the board's read fail, yet the loading view must still be
            // hidden.
            File.WriteAllText(Path.Combine(Harness.Data, "firebase-db.json"), "{");
            Do("click Canvas/LeaderBoard/Global");
            Assert.False(BoardManager.instance.loading.activeSelf);

            Harness.Home(Device(""));
            File.WriteAllText(Path.Combine(Harness.Data, "firebase-db.json"), "{");
            Do("click Canvas/Home/LeaderBoard");
            // On a fresh device the failed user read shows an error in the output or on screen.
            // With the file restored, the restart retries the restore and brings back 40 diamonds.
            Assert.Contains("Can't load the user", Do("click Canvas/LeaderBoard/FacebookLogin") + Do("screen"));
            File.WriteAllText(Path.Combine(Harness.Data, "firebase-db.json"), server);
            Harness.Restart();
            Assert.Equal(40, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void FriendsBoardListsMeAndMyFriendsByScoreWithMedals()
        {
            Harness.Home(Device("\"bestscoreTrapHipHop.mp3\":5,\"bestscoreTotal\":5", Friends));
            Do("click Canvas/Home/LeaderBoard");
            Assert.Contains("Canvas/LeaderBoard/FacebookLogin/Text", Do("screen"));
            Assert.DoesNotContain("Canvas/LeaderBoard/Loading", Do("screen"));

            Login();
            // A total of 5 sits between the friends' 50 and 1, so the medals run 1 to 3 and the
            // player's own row shows rank 2.
            Assert.Equal(new[] { "TotalRank1 Sam Lee Score: 50", "TotalRank2 Alex Rivera Score: 5", "TotalRank3 Jo Park Score: 1" }, Rows());
            Assert.Equal("2 Score: 5", MyRow());
            Assert.Equal("#2", LeaderBoardUI.instance.rankText.text);
        }

        // Players at or above my score come first (the top 20 of them), then those below fill the board to 20.
        [Theory]
        [InlineData(25, 5, "26 Score: 100", "20  Score: 106")]
        [InlineData(3, 30, "4 Score: 100", "20  Score: 15")]
        [InlineData(0, 2, "1 Score: 100", "TotalRank3  Score: 1")]
        public void GlobalBoardRanksThePlayersAroundMyScore(int above, int below, string me, string last)
        {
            // Above players score 101 up to 100+above, below players 1 up to below. With 25 above,
            // the board holds 125 down to 106 and the player ranks 26. With 3 above, the player is
            // fourth and 16 below fill it from 30 to 15. With none above, the player leads and 2
            // and 1 follow. Names are empty, hence the double space.
            var scores = Enumerable.Range(1, above).Select(i => 100 + i).Concat(Enumerable.Range(1, below));
            Harness.Home(Device("\"bestscoreTrapHipHop.mp3\":100,\"bestscoreTotal\":100",
                "\"LeaderBoards\":{\"Total\":{" + string.Join(",", scores.Select(s => "\"p" + s + "\":" + s)) + "}}"));
            Login();
            Do("click Canvas/LeaderBoard/Global");

            List<string> rows = Rows();
            Assert.Equal(Math.Min(20, above + below + 1), rows.Count);
            Assert.StartsWith("TotalRank1 ", rows[0]);
            Assert.EndsWith(": " + (100 + above), rows[0]);
            Assert.Equal(last, rows.Last());
            Assert.Equal(me, MyRow());
            // Topping the global board sets istop1 and shows an achievement popup.
            Assert.Equal(above == 0 ? 1 : 0, PlayerPrefs.GetInt("istop1"));
            Assert.Equal(above == 0, AchievementPopUp.instance != null);
        }

        [Fact]
        public void NewBestAfterARunGoesToTheBoardsAndPausingBacksUp()
        {
            Harness.Home(Device("\"PlayCount\":1"));
            Login();
            Do("click Canvas/LeaderBoard/Close");
            Harness.PlaySong0UntilTheRunEnds();
            // The run's score reaches the song board, the total board and the user's score at
            // once.
            int score = GameController.controller.score;
            Assert.Equal(score, (int)Server("LeaderBoards/TrapHipHop/" + CoreUser.instance.user.auId));
            Assert.Equal(score, (int)Server("LeaderBoards/Total/" + CoreUser.instance.user.auId));
            Assert.Equal(score, (int)Me("score/TrapHipHop"));
            // The trailing comma keeps the match from hitting a longer number. gameData lacks the
            // current diamonds until pause backs it up.
            string diamonds = "\"diamonds\":" + CoreData.instance.GetDiamonds() + ",";
            Assert.DoesNotContain(diamonds, (string)Me("gameData"));

            Do("pause");
            Assert.Contains(diamonds, (string)Me("gameData"));
        }

        [Fact]
        public void FriendListHoldsThoseWithAScoreOnTheBoardBestFirst()
        {
            Harness.Home(Device("\"bestscoreTrapHipHop.mp3\":60,\"bestscoreTotal\":60", Friends));
            Login();
            // Each entry is the name plus its rank on that board. Friends without a score on the
            // board are left out, and the player's 60 ranks first.
            Func<string, string> list = board => string.Join(",", CoreUser.instance.GetFriendList(board).Select(u => u.name + u.ranks[board]));
            Assert.Equal("Alex Rivera1,Sam Lee2,Jo Park3", list("Total"));
            Assert.Equal("Alex Rivera1,Sam Lee2", list("TrapHipHop"));
            Assert.Equal("", list("Song2"));
        }

        [Fact]
        public void RestoreGameDataWritesEachKindOfKey()
        {
            Harness.Home(Device("\"bestscoreSong4.mp3\":77,\"achie_RETRY_50\":3"));
            // Entry scores become bests with .mp3 added to the song name, and gameData restores
            // diamonds, ints, strings, stars, themes, achievements and song types.
            var user = new UserEntry { scores = { { "TrapHipHop", 40 }, { "Song3", 9 } } };
            user.gameData = "{\"diamonds\":321,\"retry\":4,\"themes\":\"0,1,3\",\"beststarsTrapHipHop.mp3\":2,"
                + "\"selected_themeTrapHipHop.mp3\":3,\"achie_SCORE_100\":3,\"Song2.mp3\":\"OPEN\"}";
            user.RestoreGameData();

            Assert.Equal(321, CoreData.instance.GetDiamonds());
            Assert.Equal(4, PlayerPrefs.GetInt("retry"));
            Assert.Equal("0,1,3", PlayerPrefs.GetString("themes"));
            Assert.Equal(2, CoreData.GetBestStars("TrapHipHop.mp3"));
            Assert.Equal(3, CoreData.GetSelectedTheme("TrapHipHop.mp3"));
            Assert.Equal(AchievementStatus.RECEIVED, AchievementObj.GetByType(AchievementType.SCORE_100).status);
            // RETRY_50, saved locally as 3, goes back to LOCK, and Song4's local best of 77
            // becomes 0, since neither is in the entry.
            Assert.Equal(AchievementStatus.LOCK, AchievementObj.GetByType(AchievementType.RETRY_50).status);
            Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Song2.mp3", "LOCK"));
            Assert.Equal(40, CoreData.GetBestScore("TrapHipHop.mp3"));
            Assert.Equal(9, CoreData.GetBestScore("Song3.mp3"));
            Assert.Equal(0, CoreData.GetBestScore("Song4.mp3"));
        }
    }
}
