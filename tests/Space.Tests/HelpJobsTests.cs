/*
 * Checks the help popup opened from the header's help button: the section it scrolls to depends on
 * the screen it opens over, and it contacts support, closes and expands entries. PressHelp taps
 * the button, runs two frames so the popup opens, then returns the current popup. ScrolledTo reads
 * the scroll content's y offset, which the tests compare with a section header cell's position.
 */
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class HelpJobsTests
    {
        static HelpPopup PressHelp()
        {
            EventSystem.Tap(ScreenManager.Instance.GetOverlay("Header").GetComponent<Header>().helpButton.gameObject);
            EngineLoop.RunFrames(2);
            return (HelpPopup)PopupManager.Instance.CurrentPopup;
        }

        static float ScrolledTo(HelpPopup popup) { return popup.helpScroll.Scroll.content.anchoredPosition.y; }

        [Fact]
        public void HelpFromTheShopOpensAtTheShoppingSectionAndContactsSupport()
        {
            using (var host = new GameHost())
            {
                PlayerFlows.LoadReturningPlayer(host);
                // Footer button 1 opens the shop, so help then opens over it.
                EventSystem.Tap(Footer.Instance.buttons[1].gameObject);

                var help = PressHelp();
                // Every helpList entry, headers included, becomes one cell, and four of those
                // cells are headers.
                Assert.Equal(TutorialManager.Instance.helpList.Count, help.helpScroll.Count);
                Assert.Equal(4, help.helpScroll.HeaderCount);
                // A positive y rules out a pass where the scroll simply stayed at the top.
                Assert.True(help.helpScroll.FindCell("SHOPPING").position.y > 0);
                Assert.Equal(help.helpScroll.FindCell("SHOPPING").position.y, ScrolledTo(help));

                // Tapping contact support logs exactly one e-mail line, which must start with the
                // support address and subject and must carry the user's device info.
                var mail = Assert.Single(PlayerFlows.Logged("EtceteraAndroid e-mail to ", () => EventSystem.Tap(help.transform.Find("ContactSupportButton").gameObject)));
                Assert.StartsWith(GameConstants.Strings.SupportFeedbackEmail + ": Support & Feedback", mail);
                Assert.Contains(UserManager.CollectUserDeviceInfo(), mail);
                // Closing clears the help's scroll as the popup is destroyed, with no exception.
                Assert.Empty(PlayerFlows.Logged("System.", () => { ProfilePrefabs.Tap(help, "CloseButton"); EngineLoop.RunFrames(2); }));
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
        }

        [Fact]
        public void HelpInTheTutorialsFirstRoomOpensAtTheRoomsSectionAndAnOpenedEntryShowsItsBody()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                // Loading to GAME with a fresh data folder leads into the tutorial's first room
                // without further taps.
                host.RunUntil(() => ScreenManager.Instance.OpenScreen is RoomDesignScreen, "the tutorial's first room");

                var help = PressHelp();
                Assert.Equal(help.helpScroll.FindCell("DESIGNING A ROOM").position.y, ScrolledTo(help));
                var entry = TutorialManager.Instance.helpList.Find(h => h.section == "RoomDesignScreen" && !h.isHeader);
                float closed = help.helpScroll.FindCell(entry).size.y;
                // The tap goes to the entry's background in its live layout, found by its Data;
                // this opens the entry, and its cell grows to fit the body.
                EventSystem.Tap(help.helpScroll.Scroll.content.GetComponentsInChildren<HelpLayout>().First(layout => layout.Data == entry).BG.gameObject);
                Assert.True(entry.isOpen);
                Assert.True(help.helpScroll.FindCell(entry).size.y > closed);
            }
        }
    }
}
