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

            Harness.Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
            Harness.Until(() => Engine.sceneName == "Theme0");
            Harness.Do("down 360 600");
            Harness.Until(() => GameController.controller.score >= 2);
            Assert.Contains("Canvas/TopBar/Score: 2", Harness.Do("screen"));

            Harness.Until(() => UIController.ui.gameover.activeSelf);
            Assert.Contains("Canvas/GameOver/Score: " + GameController.controller.score, Harness.Do("screen"));
            Assert.Empty(Engine.exceptions);
        }
    }
}
