/*
 * Checks that tapping the invite-friends row, added to the room's borrow panel, logs both an
 * invite_opened and an invite_sent event with zero recipients. Logged scans GameServer.PixelLog
 * for one query holding all three key=value pairs. The player never signs in to a social account.
 */
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class InviteJobsTests
    {
        static bool Logged(string action, string source, int recipients)
        {
            return GameServer.PixelLog.Any(q => q.Contains("action_item=" + action) && q.Contains("source=" + source) && q.Contains("recipients=" + recipients));
        }

        [Fact]
        public void InvitingFriendsFromTheRoomReachesNobodyWithoutAFacebookSignIn()
        {
            using (var host = new GameHost())
            {
                var screen = PlayerFlows.EnterALiveRoom(host);
                var friends = screen.mBorrowPanel.uiScroll;
                // The invite row is added to the scroll by hand from the panel's prefab, and
                // Refresh lays it out so the tap can reach it.
                friends.AddLayout(null, screen.mBorrowPanel.moreFriendsPrefab);
                friends.Refresh();
                EventSystem.Tap(friends.Scroll.content.GetComponentInChildren<InviteFriendsButton>().gameObject);

                host.RunUntil(() => Logged("invite_opened", "RoomDesignScreen", 0) && Logged("invite_sent", "RoomDesignScreen", 0), "the invite logged");
            }
        }
    }
}
