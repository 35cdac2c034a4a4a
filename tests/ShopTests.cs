/*
 * Shop and purchase tests against stubbed Unity Purchasing, where product availability and a
 * static StandardPurchasingModule.paid flag decide whether a click completes. Continue gives a
 * first run that ends on the continue screen with a chosen diamond count. The NeedMore tests call
 * Util.ShowNeedMore directly and check which popup and title it opens.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        // A first run that ends on the continue screen (any score earns it), with the given diamonds.
        static void Continue(int diamonds)
        {
            Harness.Home(Harness.Prefs("\"diamonds\": " + diamonds));
            Harness.PlaySong0UntilTheRunEnds(true);
        }

        [Fact]
        public void ShopShowsItsPackagesWithTheStorePricesAndBuyingUnpaidChangesNothing()
        {
            Harness.Home();
            // a product the store does not offer keeps the price the shop was built with
            Product unknown = InAppPurchaser.instance.GetProduct(3);
            unknown.availableToPurchase = false;
            string output, screen;
            try
            {
                output = Harness.Output(() => Harness.Do("click Canvas/Home/Shop"));
                screen = Harness.Do("screen");
            }
            finally
            {
                unknown.availableToPurchase = true;
            }
            Assert.Contains("iap_impression", output);
            foreach (int i in new[] { 1, 2, 4, 5 }) Assert.Contains("Canvas/Shop(Clone)/Window/Package" + i + "/Btn/Price: $0.01", screen);
            Assert.Contains("Canvas/Shop(Clone)/Window/Package3/Btn/Price: $2.99", screen);
            Assert.Contains("Canvas/Shop(Clone)/Window/Package1/Text: Remove ads", screen);
            Assert.Contains("Canvas/Shop(Clone)/Window/Package5/Text: +2000", screen);

            output = Harness.Output(() => Harness.Do("click Canvas/Shop(Clone)/Window/Package2/Btn"));
            // The click logs the package's id, name and $0.99 price, not the store's $0.01.
            Assert.Contains("iap_click {item_id: diamond1, item_name: +100, item_price: $0.99}", output);
            Assert.Contains("SoundPool play button.mp3", output);
            // Without paid set the purchase never completes: after a second the diamonds are still
            // 15 and no success message shows.
            Harness.Do("wait 1");
            Assert.Equal(15, CoreData.instance.GetDiamonds());
            Assert.DoesNotContain("Purchase successful", Harness.Do("screen"));
        }

        // Each store product completes its own package: removeads turns on no-ads, the others add their diamonds.
        [Theory]
        [InlineData(1, 15)]
        [InlineData(2, 115)]
        [InlineData(3, 365)]
        [InlineData(4, 815)]
        [InlineData(5, 2015)]
        public void CompletedPurchaseGivesItsPackage(int package, int diamonds)
        {
            Harness.Home();
            Harness.Do("wait 2");
            Harness.Do("click Canvas/Home/Shop");
            // Setting paid before the click makes the store complete the purchase during it.
            StandardPurchasingModule.paid = true;
            Harness.Do("click Canvas/Shop(Clone)/Window/Package" + package + "/Btn");
            // Each diamond package adds its amount to 15: +100 gives 115, +2000 gives 2015;
            // removeads adds none.
            Assert.Equal(diamonds, CoreData.instance.GetDiamonds());
            Assert.Contains("Purchase successful!", Harness.Do("screen"));
            Assert.Equal(package == 1, Configuration.instance.isNoAds);
            Assert.Equal(package == 1, AdsManager.instance.adn.bannerStatus == AdNetwork.BANNER_STATUS.HIDDEN);
            // After removeads the Package1 entry is hidden, along with the banner.
            Assert.Equal(package != 1, Program.Find("Canvas/Shop(Clone)/Window/Package1").activeSelf);
            Assert.Empty(Engine.exceptions);
        }

        // Missing at most two thirds of the price asks for a video, more opens the Shop.
        [Theory]
        [InlineData(30, 10, "NeedDiamonds", "You need 20 more diamonds")]
        [InlineData(30, 9, "Shop", "You need 21 more diamonds")]
        [InlineData(50, 17, "NeedDiamonds", "You need 33 more diamonds")]
        [InlineData(50, 16, "Shop", "You need 34 more diamonds")]
        public void ShowNeedMoreAsksForAVideoUpToTwoThirdsMissing(int price, int diamonds, string popup, string title)
        {
            Harness.Home(Harness.Prefs("\"diamonds\": " + diamonds));
            Util.ShowNeedMore(price, VIDEOREWARD.GETDIAMOND);
            Harness.Do("frames 2");
            // Missing diamonds are price minus held. For 30 the line is 20 (two thirds): 10 held
            // misses 20 and gets the video popup, 9 misses 21 and gets the Shop. For 50 two thirds
            // is 33.3, so missing 33 asks for a video and 34 opens the Shop.
            Assert.Contains("Canvas/" + popup + "(Clone)/Window/Title: " + title, Harness.Do("screen"));
        }

        [Fact]
        public void NeedDiamondsVideoContinuesTheRunAndSpendsTheDiamonds()
        {
            // 15 diamonds are not enough to continue, so the diamond button opens the NeedDiamonds
            // popup.
            Continue(15);
            Harness.Do("click Canvas/Continue/Diamond");
            Harness.Until(() => IronSource.Agent.isRewardedVideoAvailable());
            Harness.Do("click Canvas/NeedDiamonds(Clone)/Window/Video");
            Harness.Until(() => !UIController.ui.continueui.activeSelf);
            Assert.True(UIController.ui.gameui.activeSelf);
            Assert.Equal(1, GameController.controller.replayCount);
            // After the video the run continues once and the 15 diamonds held are spent.
            Assert.Equal(0, CoreData.instance.GetDiamonds());
            Assert.Empty(Engine.exceptions);
        }

        [Theory]
        [InlineData(15, "NeedDiamonds")]
        public void ClosingTheNeedMorePopupMovesTheContinueScreenOn(int diamonds, string popup)
        {
            Continue(diamonds);
            Harness.Do("click Canvas/Continue/Diamond");
            Assert.True(UIController.ui.continueui.activeSelf);
            Harness.Do("click Canvas/" + popup + "(Clone)/Window/Close");
            // Closing the popup also closes the continue screen and shows game over.
            Assert.False(UIController.ui.continueui.activeSelf);
            Assert.True(UIController.ui.gameover.activeSelf);
            Assert.Empty(Engine.exceptions);
        }
    }
}
