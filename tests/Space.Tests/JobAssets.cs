using System;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.UI;

namespace Space.Tests
{
    /// <summary>
    /// What the submitting, voting, results, leaderboard and design info jobs' tests share:
    /// entering, furnishing and submitting a room, and the stand-in server's clock.
    /// </summary>
    public static class JobAssets
    {
        /// <summary>A design for challenge 204 that meets its rules with items a new player can buy.</summary>
        public static readonly (string, int)[] OwnDesign = { ("sofa_01", 1002), ("chair_01", 1004), ("lamp_01", 1008) };

        /// <summary>A returning player's game, loaded after the action (the server's data changed, say).</summary>
        public static GameHost Load(GameHost host, Action beforeLoading = null)
        {
            beforeLoading?.Invoke();
            PlayerFlows.LoadReturningPlayer(host);
            return host;
        }

        /// <summary>Enters the challenge as the feed's popup does, until the design screen is open.</summary>
        public static RoomDesignScreen Enter(GameHost host, int challengeId)
        {
            ChallengeManager.Instance.TryEnterChallenge(ChallengeManager.Instance.GetChallengeByID(challengeId));
            host.RunUntil(() => ChallengeManager.ChallengeIsActive && !ChallengeManager.Instance.ChallengeLoading, "the design screen");
            return (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
        }

        /// <summary>Puts each item in its spawner as the design screen does: the icon selects the spawner, the row the item, and an unowned item, previewed, is bought through its purchase button.</summary>
        public static void Furnish(GameHost host, params (string spawner, int item)[] design)
        {
            var manager = ChallengeManager.Instance;
            foreach (var (name, id) in design)
            {
                var item = ItemManager.GetByItemID(id);
                manager.SelectSpawner(manager.RoomData.Spawners.First(s => s.name == name), false);
                manager.SelectItem(item, true, true);
                if (manager.RoomData.GetPreview(manager.CurrentSpawner) == item)
                    manager.TryPurchaseItem(item, t => { });
                host.RunUntil(() => manager.CurrentSpawner.SpawnedObject != null && manager.RoomData.GetPreview(manager.CurrentSpawner) == null, "placing " + id);
            }
        }

        /// <summary>The design screen's ENTER opens the challenge's info popup, whose footer submits.</summary>
        public static void PressEnter(RoomDesignScreen screen)
        {
            screen.OnSubmitButtonPressed();
            ((ChallengeInfoPopup)PopupManager.Instance.CurrentPopup).OnFooterButtonPressed();
        }

        /// <summary>Enters challenge 204, furnishes it with OwnDesign and submits it, ending on the feed.</summary>
        public static void SubmitDesign(GameHost host)
        {
            var screen = Enter(host, 204);
            Furnish(host, OwnDesign);
            PressEnter(screen);
            host.RunUntil(() => PopupManager.Instance.CurrentPopup is SubmitPopup, "the submit popup");
            PopupManager.Instance.DismissPopup();
        }

        /// <summary>Moves the stand-in server's clock just past the time.</summary>
        public static void ServerTimeAfter(long time)
        {
            Space.Server.GameServer.ClockOffset = time + 1 - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
