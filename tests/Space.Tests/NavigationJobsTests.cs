using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class NavigationJobsTests
    {

        static void Back()
        {
            Input.PressKey(KeyCode.Escape);
            EngineLoop.RunFrames(2);
        }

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
                Assert.Same(Footer.Instance.buttons[0], Footer.Instance.GetActiveFooter());

                var items = BrandedItems();
                // As an item row's info button does, then the item's brand, then another item.
                Engine.screen.Transition("FurnitureInfoScreen", items[0]);
                var info = (FurnitureInfoScreen)Engine.screen.OpenScreen;
                info.OnBrandPressed();
                var brand = (BrandInfoScreen)Engine.screen.OpenScreen;
                Assert.Equal(Engine.GameData.brandDict[items[0].brandID].name.ToUpper(), brand.headerText.text);
                Engine.screen.Transition("FurnitureInfoScreen", items[1]);
                Assert.Same(info, Engine.screen.OpenScreen);
                Assert.Same(items[1], info.furnitureGroup.mData);

                Back();
                Assert.Same(brand, Engine.screen.OpenScreen);
                Back();
                Assert.Same(info, Engine.screen.OpenScreen);
                Assert.Same(items[0], info.furnitureGroup.mData);
                Assert.True(brand == null);
                Assert.True(Engine.screen.CanGoBack);

                Footer.Instance.OnFooterButtonPressed(Footer.Instance.buttons[0]);
                Assert.Same(home, Engine.screen.OpenScreen);
                Assert.False(Engine.screen.CanGoBack);
                Assert.False(info.gameObject.activeSelf);

                Back();
                var popup = (GenericPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("ARE YOU SURE?", popup.headerLabel.text);
                Assert.Equal("Do you want to leave Design Home?", popup.boldBodyLabel.text);
                popup.buttons[0].button.onClick.Invoke();
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.Same(home, Engine.screen.OpenScreen);

                Back();
                ((GenericPopup)PopupManager.Instance.CurrentPopup).buttons[1].button.onClick.Invoke();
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
                Engine.screen.Transition("FurnitureInfoScreen", items[0]);
                var info = (FurnitureInfoScreen)Engine.screen.OpenScreen;
                Engine.screen.Transition("FurnitureInfoScreen", items[1]);
                Assert.Same(items[0], info.furnitureGroup.mData);

                int overrides = 0;
                Engine.input.backButtonOverride = () => overrides++;
                Back();
                Assert.Equal(1, overrides);
                Assert.Null(Engine.input.backButtonOverride);
                PopupManager.Instance.Message("TITLE", "text");
                Back();
                Assert.Null(PopupManager.Instance.CurrentPopup);
                Assert.Same(info, Engine.screen.OpenScreen);
            }
        }
    }
}
