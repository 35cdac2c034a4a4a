/*
 * Tests for the lucky spin popup that the game-over screen offers, driven through Harness
 * commands. Open starts from Home, seeds Unity's random generator, plays song 0 until the run ends
 * and clicks the popup open. Spin waits for a rewarded video, clicks Spin and waits until the spin
 * effect moves to another item, which it treats as the prize. Several tests edit spin.items or
 * remote config values directly to force an outcome, and each ends by checking that
 * Engine.exceptions is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LuckySpinTests
    {
        // A first run to the game-over screen, then the lucky spin it offers.
        static LuckySpin Open(System.Action<string> prepare = null, int seed = 1)
        {
            // prepare goes to Harness.Home, which hands it the data directory; other tests use it
            // to write prefs or config files there.
            Harness.Home(prepare);
            // Seeding before the run makes the run and the popup's random choices repeat for a
            // given seed, which the seed-2 test below relies on.
            UnityEngine.Random.InitState(seed);
            Harness.PlaySong0UntilTheRunEnds();
            Harness.Do("click Canvas/GameOver/LuckySpin");
            return LuckySpin.instance;
        }

        // Spin once the video is ready; the prize is where the effect lands.
        static GameObject Spin(LuckySpin spin)
        {
            // The effect's parent before the spin; the spin counts as finished once the effect
            // sits under a different item.
            Transform last = spin.effect.transform.parent;
            // A spin plays a rewarded video (its rad_impression line is checked below), so the
            // click only makes sense once the stub reports one ready.
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            Harness.Do("click Canvas/LuckySpin(Clone)/Window/SpinArea/Spin");
            Harness.Until(() => spin.effect.transform.parent != last, 60);
            // Read after the move, activeItem is the item the effect landed on.
            return spin.activeItem;
        }

        [Fact]
        public void SpinPlaysAVideoThenGivesThePrizeAndTheWonItemDropsOut()
        {
            LuckySpin spin = Open();
            string screen = Harness.Do("screen");
            Assert.Contains("Canvas/LuckySpin(Clone)/Window/0/Text: +10", screen);
            Assert.Contains("Canvas/LuckySpin(Clone)/Window/4/Text: +50", screen);
            Transform fourth = spin.items[3].transform;
            // Place 3 holds either a ball or a song, so exactly one of its two children is shown.
            Assert.NotEqual(fourth.Find("Ball").gameObject.activeSelf, fourth.Find("Song").gameObject.activeSelf);

            int diamonds = CoreData.instance.GetDiamonds();
            GameObject won = null;
            string output = Harness.Output(() => won = Spin(spin));
            Assert.Contains("rad_impression {location: LUCKY_SPIN, reward: LUCKY_SPIN}", output);
            Transform text = won.transform.Find("Text");
            // An item without a Text child (the ball or song place) counts as 0 diamonds;
            // otherwise the first character is cut off, so "+10" gives 10.
            int prize = text != null ? int.Parse(text.GetComponent<UnityEngine.UI.Text>().text.Substring(1)) : 0;
            Assert.Equal(diamonds + prize, CoreData.instance.GetDiamonds());
            Assert.Contains("SPIN AGAIN", Harness.Do("screen"));

            Spin(spin);
            // A won item leaves items, so a later spin cannot land on it again, and its Deactive
            // child marks it as gone.
            Assert.DoesNotContain(won, spin.items);
            Assert.True(won.transform.Find("Deactive").gameObject.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        [Theory]
        [InlineData(true, false, new[] { 50, 40, 30, 20, 10 })]
        [InlineData(true, true, new[] { 50, 30, 20, 10 })]
        [InlineData(false, false, new[] { 1, 1, 1, 1, 1 })]
        public void GetRandomResultWeighsItemsByTheirNumber(bool decrease, bool secondWon, int[] weights)
        {
            // Expected shares are weight over weight sum: with decrease on, item 0 gets 50/150 ≈
            // 0.333 and with it off each of five gets 1/5 = 0.2. With item 1 removed the weight 40
            // goes with it, so the weights follow the items' original places.
            Harness.Home();
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.LuckySpin_DecreaseProbability] = decrease;
            LuckySpin spin = Util.ShowPopUp("LuckySpin").GetComponent<LuckySpin>();
            if (secondWon) spin.items.RemoveAt(1);
            // A fixed seed and 20000 draws keep each observed share inside the ±0.02 band.
            UnityEngine.Random.InitState(3);
            int[] counts = new int[spin.items.Count];
            const int draws = 20000;
            for (int i = 0; i < draws; i++) counts[spin.GetRandomResult()]++;
            for (int i = 0; i < counts.Length; i++)
                Assert.InRange((float)counts[i] / draws, (float)weights[i] / weights.Sum() - 0.02f, (float)weights[i] / weights.Sum() + 0.02f);
        }

        // Only Close remains after LuckySpin_MaxSpin spins, or once the last item is won.
        [Theory]
        [InlineData(1, 1)]
        [InlineData(9, 5)]
        public void SpinsEndAtTheMaximumOrWithOneItemLeft(int maxSpin, int spins)
        {
            LuckySpin spin = Open();
            // Set after the popup is open, so the limit applies to the spins that follow.
            RemoteCfg.instance.RemoteDict[RemoteCfg.Key.LuckySpin_MaxSpin] = maxSpin;
            // With maxSpin 1 a single spin ends it; with maxSpin 9 the five items run out first,
            // since each win drops one, so the fifth spin ends it.
            for (int i = 1; i < spins; i++) Spin(spin);
            Assert.False(spin.closeBtn.activeSelf);
            Spin(spin);
            Assert.True(spin.closeBtn.activeSelf);
            // Once spinning has ended the Spin button is no longer active, so Harness reports it
            // cannot click it.
            Assert.Contains("no active object", Harness.Do("click Canvas/LuckySpin(Clone)/Window/SpinArea/Spin"));
            Assert.Empty(Engine.exceptions);
        }

        // seed 2 draws the song for item 3
        [Fact]
        public void WithEverySongOpenTheFourthPlaceIsABallAndWinningItShowsClose()
        {
            // Range(2, 4) marks Song2 to Song5 as OPEN in prefs.
            LuckySpin spin = Open(Harness.Prefs("", string.Join(",", Enumerable.Range(2, 4).Select(i => "\"Song" + i + ".mp3\": \"OPEN\""))), 2);
            GameObject fourth = spin.items[3];
            // Leaving only the fourth item forces the spin to land on it.
            spin.items.RemoveAll(item => item != fourth);
            Spin(spin);
            Assert.True(fourth.transform.Find("Ball").gameObject.activeSelf);
            Assert.True(spin.closeBtn.activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TappingAWonBallReplaysWithItAndAWonSongPlaysIt(bool ball)
        {
            // with every ball open the fourth place is a song
            LuckySpin spin = Open(ball ? null : Harness.Prefs("", "\"balls\": \"" + string.Join(",", Enumerable.Range(0, 12)) + "\""));
            Transform fourth = spin.items[3].transform;
            if (ball)
            {
                // The ball case forces the Ball view rather than depending on what the seed drew.
                fourth.Find("Ball").gameObject.SetActive(true);
                fourth.Find("Song").gameObject.SetActive(false);
            }
            // The song name is read before spinning so the won song can be looked up afterwards.
            string name = fourth.Find("Song/Text").GetComponent<UnityEngine.UI.Text>().text;
            spin.items.RemoveAll(item => item != fourth.gameObject);
            Spin(spin);
            // Tapping the won place at index 3 uses the prize.
            Harness.Do("click Canvas/LuckySpin(Clone)/Window/3");
            if (ball)
            {
                Assert.True(CoreData.GetSelectedBall() > 0 && CoreData.IsOpenBall(CoreData.GetSelectedBall()));
                Assert.True(UIController.ui.gameui.activeSelf);
                Assert.False(UIController.ui.gameover.activeSelf);
            }
            else
            {
                // The won song is found by its shown name; winning it makes it OPEN, and the game
                // then starts a run with it.
                Item song = RemoteFilesData.instance.songList.Values.First(s => s.name == name);
                Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType(song.path, song.type));
                Harness.Until(() => GameController.controller != null && Spawner.s.song == song);
            }
            Assert.Empty(Engine.exceptions);
        }
    }
}
