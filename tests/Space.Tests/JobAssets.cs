using System;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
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

        /// <summary>The scroll's row showing the data, the scroll dragged to it first when it is out of view.</summary>
        public static T Row<T>(UIScroll scroll, object data) where T : UIRowBase
        {
            var cell = scroll.FindCell(data);
            if (cell.instances.Count == 0)
            {
                EventSystem.Drag(scroll.gameObject, new Vector2(0, cell.position.y - scroll.Scroll.content.anchoredPosition.y));
                EngineLoop.RunFrame();
            }
            return (T)cell.instances.Single();
        }

        /// <summary>Taps the challenge's row in the open feed, until its info popup shows.</summary>
        public static ChallengeInfoPopup OpenChallengeInfo(GameHost host, int challengeId)
        {
            var feed = (ChallengeFeedScreen)ScreenManager.Instance.OpenScreen;
            var row = Row<ChallengeLayout>(feed.challengeScroll, ChallengeManager.Instance.GetChallengeByID(challengeId));
            EventSystem.Tap(row.transform.Find("ChallengeImageLayout").gameObject);
            host.RunUntil(() => PopupManager.Instance.CurrentPopup is ChallengeInfoPopup, "the challenge's info");
            return (ChallengeInfoPopup)PopupManager.Instance.CurrentPopup;
        }

        /// <summary>Enters the challenge from the open feed, its row then its popup's ENTER, until the design screen is open.</summary>
        public static RoomDesignScreen Enter(GameHost host, int challengeId)
        {
            EventSystem.Tap(OpenChallengeInfo(host, challengeId).footerButton.gameObject);
            host.RunUntil(() => ChallengeManager.ChallengeIsActive && !ChallengeManager.Instance.ChallengeLoading, "the design screen");
            return (RoomDesignScreen)ScreenManager.Instance.OpenScreen;
        }

        /// <summary>The open design screen's list of items for the selected spawner.</summary>
        static UIScroll ItemList { get { return ((RoomDesignScreen)ScreenManager.Instance.OpenScreen).furnitureGrid; } }

        /// <summary>Taps the spawner's icon in the open design screen.</summary>
        public static void TapIcon(string spawner)
        {
            EventSystem.Tap(((RoomDesignScreen)ScreenManager.Instance.OpenScreen).Icons.First(icon => icon.Spawner.name == spawner).gameObject);
        }

        /// <summary>Taps the spawner's icon, unless the screen has it selected already, and the item's row in the design screen's list.</summary>
        public static FurnitureData Pick(GameHost host, string spawner, int itemId)
        {
            var item = ItemManager.GetByItemID(itemId);
            if (ChallengeManager.Instance.CurrentSpawner?.name != spawner) TapIcon(spawner);
            host.RunUntil(() => !ItemList.IsAnimating, "the item list");
            EventSystem.Tap(Row<FurnitureItemButton>(ItemList, item).selectButton.gameObject);
            return item;
        }

        /// <summary>Puts each item in its spawner as the design screen does: the icon selects the spawner, the row the item, and an unowned item, previewed, is bought through its purchase button.</summary>
        public static void Furnish(GameHost host, params (string spawner, int item)[] design)
        {
            var manager = ChallengeManager.Instance;
            foreach (var (name, id) in design)
            {
                var item = Pick(host, name, id);
                if (manager.RoomData.GetPreview(manager.CurrentSpawner) == item)
                    EventSystem.Tap(Row<FurnitureItemButton>(ItemList, item).purchaseButton.button.gameObject);
                host.RunUntil(() => manager.CurrentSpawner.SpawnedObject != null && manager.RoomData.GetPreview(manager.CurrentSpawner) == null, "placing " + id);
            }
        }

        /// <summary>The design screen's ENTER opens the challenge's info popup, whose footer submits.</summary>
        public static void PressEnter(RoomDesignScreen screen)
        {
            EventSystem.Tap(screen.finishButton.gameObject);
            EventSystem.Tap(((ChallengeInfoPopup)PopupManager.Instance.CurrentPopup).footerButton.gameObject);
        }

        /// <summary>Enters the challenge (204 unless named), furnishes it with OwnDesign and submits it, ending on the feed.</summary>
        public static void SubmitDesign(GameHost host, int challengeId = 204)
        {
            var screen = Enter(host, challengeId);
            Furnish(host, OwnDesign);
            PressEnter(screen);
            host.RunUntil(() => PopupManager.Instance.CurrentPopup is SubmitPopup, "the submit popup");
            PlayerFlows.Back();
        }

        /// <summary>Moves the stand-in server's clock just past the time.</summary>
        public static void ServerTimeAfter(long time)
        {
            Space.Server.GameServer.ClockOffset = time + 1 - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
