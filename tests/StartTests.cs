/*
 * Drives the game from startup to the home screen, then through one run, checking the screen text
 * and that the engine recorded no exceptions.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitReachesHomeAndARunEndsOnTheGameOverScreen()
        {
            Harness.Home();
            Assert.Contains("Canvas/TopBar/Diamonds: 15", Harness.Do("screen"));

            Harness.PlaySong0UntilTheRunEnds();
            Assert.Contains("Canvas/GameOver/Score: 2", Harness.Do("screen"));
            // The screen checks alone can pass even when an exception was recorded, so this check
            // is made after both phases.
            Assert.Empty(Engine.exceptions);
        }
    }
}
