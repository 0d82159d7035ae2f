/*
 * Walks the shop screens much as a player does. The tests cover new arrivals at a set clock time,
 * the category and brand grids, narrowing a grid with the search bar's filters, and item and brand
 * web links. They also check that the footer brings the shop back. SetClock shifts the static
 * debug time offset on CSTime, so every test that sets it puts it back to 0 in a finally. WebViews
 * captures the URLs logged for the web view, and Row finds a grid row by the data object it shows.
 * OpenItem chains the footer, brand and item taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class ShoppingJobsTests
    {
        /// <summary>Moves the game's clock (its debug time offset) to a Unix time.</summary>
        internal static void SetClock(long unixTime)
        {
            // Adds the gap between the target and now to the offset. For example, with now at 1000
            // and a target of 1600, the offset grows by 600.
            CSTime.TimeOffset += (int)(unixTime - CSTime.Now);
        }

        /// <summary>The URLs the web view stand-in is asked to show while the action runs.</summary>
        internal static List<string> WebViews(Action action)
        {
            // Strips the " (closed)" suffix so that logged URLs compare equal to plain addresses.
            return PlayerFlows.Logged("EtceteraAndroid web view: ", action).Select(line => line.Replace(" (closed)", "")).ToList();
        }

        /// <summary>
        /// Throws InvalidCastException if the open screen is of another type.
        /// </summary>
        static T Open<T>() where T : UIScreen { return (T)ScreenManager.Instance.OpenScreen; }

        static UIRowBase Row(UIContainer grid, object data)
        {
            // First throws if no row in the grid holds the data.
            return grid.Instances.First(row => row.Data == data);
        }

        /// <summary>Opens the item's info as the player does: the footer's shop (open, or not on the stack), the item's brand, then the item's row.</summary>
        internal static FurnitureInfoScreen OpenItem(FurnitureData item)
        {
            // Footer button 1 is the shop. Two frames let the screen open before it is read.
            EventSystem.Tap(Footer.Instance.buttons[1].gameObject);
            EngineLoop.RunFrames(2);
            // The brand row is found through the item's brandID in the game data's brand
            // dictionary.
            EventSystem.Tap(Row(Open<ShoppingScreen>().brandsGrid, Engine.GameData.brandDict[item.brandID]).gameObject);
            EngineLoop.RunFrames(2);
            // The item's info screen is current straight after the tap, with no frames run.
            EventSystem.Tap(Row(Open<ShoppingGridScreen>().filteredGrid, item).gameObject);
            return Open<FurnitureInfoScreen>();
        }

        [Fact]
        public void ThePlayerBrowsesNewArrivalsABrandsItemsAndOpensTheItemAndBrandSites()
        {
            using (var host = new GameHost())
            {
                PlayerFlows.LoadReturningPlayer(host);
                try
                {
                    // 1577959200 is 10:00 UTC on 2 January 2020, the date shown in the arrivals
                    // header below.
                    SetClock(1577959200);
                    EventSystem.Tap(Footer.Instance.buttons[1].gameObject);
                    EngineLoop.RunFrames(2);
                    var shop = Open<ShoppingScreen>();
                    // Three cells: the date header at index 0, then items 1007 and 1009.
                    Assert.Equal(3, shop.arrivalsGrid.Count);
                    Assert.Equal(0, shop.arrivalsGrid.FindCell("JANUARY 02, 2020").index);
                    Assert.Equal(1, shop.arrivalsGrid.FindCell(ItemManager.GetByItemID(1007)).index);
                    Assert.Equal(2, shop.arrivalsGrid.FindCell(ItemManager.GetByItemID(1009)).index);
                    // Categories and brands are both listed alphabetically.
                    Assert.Equal(new[] { "Chairs", "Coffee Tables", "Floor Lamps", "Plants", "Rugs", "Sofas" }, Enumerable.Range(0, shop.categoryGrid.Count).Select(i => ((FilterValue)shop.categoryGrid[i]).name));
                    Assert.Equal(new[] { "Greenroom", "Lumen Works", "Oak & Thread" }, Enumerable.Range(0, shop.brandsGrid.Count).Select(i => ((FilterValue)shop.brandsGrid[i]).name));

                    var oakAndThread = Engine.GameData.brandDict[1];
                    EventSystem.Tap(Row(shop.brandsGrid, oakAndThread).gameObject);
                    EngineLoop.RunFrames(2);
                    var grid = Open<ShoppingGridScreen>();
                    // The brand's grid holds its six items, 1001 to 1006, in that order.
                    Assert.Equal(new[] { 1001, 1002, 1003, 1004, 1005, 1006 }, Enumerable.Range(0, grid.filteredGrid.Count).Select(i => ((FurnitureData)grid.filteredGrid[i]).id));

                    EventSystem.Tap(Row(grid.filteredGrid, ItemManager.GetByItemID(1001)).gameObject);
                    var info = Open<FurnitureInfoScreen>();
                    Assert.Equal("Oak & Thread", info.furnitureGroup.brandLabel.text);
                    // The item's site URL carries ?ref=game, and the click is logged with the
                    // item's id.
                    Assert.Equal(new[] { "https://brand.example/oak-thread/harbor-sofa?ref=game" }, WebViews(() => EventSystem.Tap(info.WebsiteText.gameObject)));
                    host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("action_item=item_clicked") && q.Contains("item_id=1001")), "the item click logged");

                    EventSystem.Tap(info.BrandText.gameObject);
                    var brand = Open<BrandInfoScreen>();
                    Assert.Equal("OAK & THREAD", brand.headerText.text);
                    // The brand screen's site link is found by its child's name under the screen.
                    Assert.Equal(new[] { "https://brand.example/oak-thread?ref=game" }, WebViews(() => EventSystem.Tap(brand.transform.Find("WebsiteText").gameObject)));
                    host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("action_item=brand_clicked") && q.Contains("brand_id=1")), "the brand click logged");

                    // The footer's shop button, from a page opened from the shop, shows the shop again.
                    EventSystem.Tap(Footer.Instance.buttons[1].gameObject);
                    EngineLoop.RunFrames(2);
                    // The same shop instance is shown again, not a new one.
                    Assert.Same(shop, ScreenManager.Instance.OpenScreen);
                    Assert.True(shop.gameObject.activeInHierarchy);
                }
                finally
                {
                    // Puts the static clock back so later tests see real time.
                    CSTime.TimeOffset = 0;
                }
            }
        }

        static void OpenTheShop(GameHost host)
        {
            PlayerFlows.LoadReturningPlayer(host);
            EventSystem.Tap(Footer.Instance.buttons[1].gameObject);
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// A time of 0 leaves the clock alone. At 12:00 UTC on 2 January 2020, item 1011 has also
        /// arrived and is newest. At 11:00 UTC on 3 January, nothing is new and the grid is empty.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { 1010, 1012 })]
        [InlineData(1577966400, new[] { 1011, 1007, 1009 })]
        [InlineData(1578049200, new int[0])]
        public void NewArrivalsAreTodaysItemsAlreadyInTheStoreNewestFirstMarkedNew(long now, int[] arrivals)
        {
            using (var host = new GameHost())
            {
                try
                {
                    if (now != 0) SetClock(now);
                    OpenTheShop(host);
                    var shop = Open<ShoppingScreen>();
                    // A day's items come after one date header, so three arrivals make 4 cells.
                    // With none, even the header is absent.
                    Assert.Equal(arrivals.Length == 0 ? 0 : arrivals.Length + 1, shop.arrivalsGrid.Count);
                    for (int i = 0; i < arrivals.Length; i++)
                    {
                        // Index i + 1, since the header holds index 0.
                        Assert.Equal(i + 1, shop.arrivalsGrid.FindCell(ItemManager.GetByItemID(arrivals[i])).index);
                        var row = shop.arrivalsGrid.GetComponentsInChildren<InventoryItemButton>().First(r => r.Data == ItemManager.GetByItemID(arrivals[i]));
                        // Exactly one of the locked and new icons is shown on each arrival's row.
                        Assert.NotEqual(row.lockedIcon.activeSelf, row.newIcon.activeSelf); // new, unless locked to a higher level (1011)
                    }
                }
                finally
                {
                    CSTime.TimeOffset = 0;
                }
            }
        }

        [Fact]
        public void ACategorysGridListsItsItemsNewestFirstASecondFilterNarrowsItAndRemovingTheFiltersGoesBack()
        {
            using (var host = new GameHost())
            {
                OpenTheShop(host);
                var shop = Open<ShoppingScreen>();
                // Floor Lamps holds 1007 and 1008, listed in that order.
                var lamps = Enumerable.Range(0, shop.categoryGrid.Count).Select(i => (ItemCategory)shop.categoryGrid[i]).First(c => c.name == "Floor Lamps");
                EventSystem.Tap(Row(shop.categoryGrid, lamps).gameObject);
                EngineLoop.RunFrames(2);
                var grid = Open<ShoppingGridScreen>();
                Assert.Equal(new[] { 1007, 1008 }, Enumerable.Range(0, grid.filteredGrid.Count).Select(i => ((FurnitureData)grid.filteredGrid[i]).id));
                // The search bar opens its filter menu, and a second filter narrows the grid.
                EventSystem.Tap(grid.searchBar.gameObject);
                // The filter menu's entries are found by child name: Item Color in the primary
                // list, then Item White in the secondary list.
                EventSystem.Tap(grid.searchBar.dropdown.primaryContentContainer.Find("Item Color").gameObject);
                EventSystem.Tap(grid.searchBar.dropdown.secondaryContentContainer.Find("Item White").gameObject);
                EngineLoop.RunFrames(2);
                Assert.Equal(new[] { 1008 }, Enumerable.Range(0, grid.filteredGrid.Count).Select(i => ((FurnitureData)grid.filteredGrid[i]).id));
                EventSystem.Tap(grid.searchBar.dropdown.doneButton.gameObject);

                // Each term's button removes its filter. With none left, the grid screen gives way
                // to the shop, which becomes the open screen again.
                foreach (var term in grid.searchBar.termContainer.GetComponentsInChildren<FilterButton>()) EventSystem.Tap(term.button.gameObject);
                EngineLoop.RunFrames(2);
                Assert.Same(shop, ScreenManager.Instance.OpenScreen);
            }
        }

        [Fact]
        public void AnItemsSiteOpensWithoutATrackingLinkItsBrandLacksAndNotAtAllWithoutAnAddress()
        {
            using (var host = new GameHost())
            {
                PlayerFlows.LoadReturningPlayer(host);
                // Item 1007's address has no ?ref=game appended.
                Assert.Equal(new[] { "https://brand.example/lumen-works/arc-lamp" }, WebViews(() => EventSystem.Tap(OpenItem(ItemManager.GetByItemID(1007)).WebsiteText.gameObject)));
                // Two Backs leave the item info and the brand grid, so OpenItem starts again from
                // the shop.
                PlayerFlows.Back();
                PlayerFlows.Back();
                // Item 1003 has no address, so no web view opens.
                Assert.Empty(WebViews(() => EventSystem.Tap(OpenItem(ItemManager.GetByItemID(1003)).WebsiteText.gameObject)));
                host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("action_item=item_clicked")), "the item click logged");
                // Only one item click is logged across both taps; the tap on the item without an
                // address logs none.
                Assert.Single(GameServer.PixelLog, q => q.Contains("action_item=item_clicked"));
            }
        }
    }
}
