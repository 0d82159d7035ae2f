/*
 * Checks the screen stack through Engine.screen and PlayerFlows.Back. Screens stack together with
 * their data, and Back unwinds them in order. Footer screens clear the stack, and Back on the root
 * asks whether to leave. BrandedItems supplies shop items whose brand is shown in lists, so their
 * info and brand screens can open. The second test shows the order Back takes: an input override
 * first, then an open popup, then the screen.
 */
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class NavigationJobsTests
    {
        static FurnitureData[] BrandedItems()
        {
            return ItemManager.availableItems.Where(item => Engine.GameData.brandDict[item.brandID].showInList).ToArray();
        }

        [Fact]
        public void ScreensStackWithTheirDataBackReturnsAndFooterScreensAreRoots()
        {
            using (var host = JobsPrefabs.Load(new GameHost()))
            using (var log = new JobsPrefabs.Log())
            {
                UIScreen home = Engine.screen.OpenScreen;
                Assert.Equal(ScreenManager.HOME_SCREEN_NAME, home.name);
                // Home opens with the first footer button active.
                Assert.Same(Footer.Instance.buttons[0], Footer.Instance.GetActiveFooter());

                var items = BrandedItems();
                // An item's row in the shop, then the item's brand, then another item.
                var info = ShoppingJobsTests.OpenItem(items[0]);
                EventSystem.Tap(info.BrandText.gameObject);
                var brand = (BrandInfoScreen)Engine.screen.OpenScreen;
                Assert.Equal(Engine.GameData.brandDict[items[0].brandID].name.ToUpper(), brand.headerText.text);
                Engine.screen.Transition("FurnitureInfoScreen", items[1]); // no control in the shipped view: the brand screen lists no items
                // Moving from the brand screen back to FurnitureInfoScreen brings back the same
                // instance, now holding the second item.
                Assert.Same(info, Engine.screen.OpenScreen);
                Assert.Same(items[1], info.furnitureGroup.mData);

                PlayerFlows.Back();
                Assert.Same(brand, Engine.screen.OpenScreen);
                PlayerFlows.Back();
                Assert.Same(info, Engine.screen.OpenScreen);
                Assert.Same(items[0], info.furnitureGroup.mData);
                // Back pops the screens in order, and the info screen gets back its first item.
                // The popped brand screen compares equal to null, as Unity's == does for destroyed
                // objects.
                Assert.True(brand == null);
                Assert.True(Engine.screen.CanGoBack);

                // A footer tap returns to home as a root: the stack empties and the info screen is
                // deactivated.
                EventSystem.Tap(Footer.Instance.buttons[0].gameObject);
                Assert.Same(home, Engine.screen.OpenScreen);
                Assert.False(Engine.screen.CanGoBack);
                Assert.False(info.gameObject.activeSelf);

                // Back on the root asks to leave; the first button cancels and keeps home open.
                PlayerFlows.Back();
                var popup = (GenericPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("ARE YOU SURE?", popup.headerLabel.text);
                Assert.Equal("Do you want to leave Design Home?", popup.boldBodyLabel.text);
                EventSystem.Tap(popup.buttons[0].button.gameObject);
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.Same(home, Engine.screen.OpenScreen);

                PlayerFlows.Back();
                // The second button tries to quit; under the host this only logs "Unable to
                // quit!", and the popup closes.
                EventSystem.Tap(((GenericPopup)PopupManager.Instance.CurrentPopup).buttons[1].button.gameObject);
                Assert.True(log.Has("Unable to quit!"));
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
        }

        [Fact]
        public void BackGoesToTheOverrideThenThePopupThenTheScreenAndTheOpenScreenIsNotStackedTwice()
        {
            using (var host = JobsPrefabs.Load(new GameHost()))
            {
                var items = BrandedItems();
                var info = ShoppingJobsTests.OpenItem(items[0]);
                // A transition to the screen already open does not stack it again, so its data
                // stays the first item, unlike the path through the brand screen.
                Engine.screen.Transition("FurnitureInfoScreen", items[1]); // no control in the shipped view: the info screen lists no items
                Assert.Same(items[0], info.furnitureGroup.mData);

                int overrides = 0;
                // A back override takes precedence over everything else and is cleared after a
                // single use.
                Engine.input.backButtonOverride = () => overrides++;
                PlayerFlows.Back();
                Assert.Equal(1, overrides);
                Assert.Null(Engine.input.backButtonOverride);
                PopupManager.Instance.Message("TITLE", "text");
                // With a popup open, Back closes only the popup and the info screen stays open.
                PlayerFlows.Back();
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.Same(info, Engine.screen.OpenScreen);
            }
        }
    }
}
