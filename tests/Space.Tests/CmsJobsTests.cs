using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class CmsJobsTests
    {
        /// <summary>
        /// In a room with the spawner tweaker on. Its overlay toggle is registered only off the live
        /// backend, and this build has only the live one, so the flag is set as that toggle sets it.
        /// </summary>
        static RoomDesignScreen LoadIntoRoomWithTweaker(GameHost host)
        {
            JobsPrefabs.Load(host);
            ChallengeManager.Instance.enableSpawnerTweakerTool = true;
            return JobsPrefabs.EnterRoom(host, 204);
        }

        static DecorIcon Icon(RoomDesignScreen screen, string spawner)
        {
            return screen.Icons.First(icon => icon.Spawner.name == spawner);
        }

        static T Option<T>(SpawnerTool tool) where T : SpawnerToolOption
        {
            return tool.listOfOptions.OfType<T>().Single();
        }

        static string PopupText()
        {
            var popup = (GenericPopup)PopupManager.Instance.CurrentPopup;
            string text = popup.headerLabel.text + ": " + popup.bodyLabel.text;
            PopupManager.Instance.DismissPopup();
            return text;
        }

        [Fact]
        public void SpawnerToolDisablesAndRequiresSpawnersSavesLocallyAndSendsToTheCms()
        {
            using (var host = new GameHost())
            {
                RoomDesignScreen screen = LoadIntoRoomWithTweaker(host);
                SpawnerTool tool = screen.spawnerTool;
                ChallengeData challenge = ChallengeManager.Instance.CurrentChallenge;

                Icon(screen, "sofa_01").OnHeld(1f);
                Assert.True(tool.gameObject.activeSelf);
                Assert.Equal("D", Option<DisableSpawnerOption>(tool).buttonText.text);
                Option<DisableSpawnerOption>(tool).OnTapped();
                Icon(screen, "rug_01").OnHeld(1f);
                bool rugRequired = Icon(screen, "rug_01").Spawner.IsRequired;
                Option<RequiredSpawnerState>(tool).OnTapped();
                Assert.True(Icon(screen, "sofa_01").Spawner.IsDisabled);
                Assert.NotEqual(rugRequired, Icon(screen, "rug_01").Spawner.IsRequired);

                tool.saveLocallyButton.button.onClick.Invoke();
                Assert.Equal("CMS SUCCESS: Saved locally!", PopupText());
                Assert.Equal(new[] { "sofa_01", "rug_01" }, challenge.SpawnerData.Select(data => data.spawnerName));
                Assert.Empty(challenge.OriginalSpawnerData);

                tool.saveToCMSButton.button.onClick.Invoke();
                host.RunUntil(() => PopupManager.Instance.CurrentPopup != null, "the CMS answer");
                Assert.StartsWith("CMS SUCCESS", PopupText());
                var sent = GameServer.CmsSettings["UpdateSpawnerSettings/204"];
                Assert.Equal(WebServiceManager.UserId.ToString(), sent["userId"].ToString());
                Assert.Equal("sofa_01", sent["spawners"][0]["spawnerName"].ToString());
                Assert.Equal("true", sent["spawners"][0]["isDisabled"].ToJsonString());
                Assert.Equal(2, challenge.OriginalSpawnerData.Count);
                Assert.False(tool.saveToCMSButton.button.interactable);
            }
        }

        [Fact]
        public void CmsRefusesUnchangedDataAnOptionTappedBackDropsItsEntryAndSavedStatesApplyOnEntering()
        {
            using (var host = new GameHost())
            {
                RoomDesignScreen screen = LoadIntoRoomWithTweaker(host);
                SpawnerTool tool = screen.spawnerTool;

                tool.SendDataToCMS();
                Assert.Equal("CMS ERROR: Same as CMS data. Not pushing!!!", PopupText());
                Assert.False(GameServer.CmsSettings.ContainsKey("UpdateSpawnerSettings/204"));

                Icon(screen, "chair_01").OnHeld(1f);
                Option<DisableSpawnerOption>(tool).OnTapped();
                Icon(screen, "chair_01").OnHeld(1f);
                Assert.Equal("E", Option<DisableSpawnerOption>(tool).buttonText.text);
                Option<DisableSpawnerOption>(tool).OnTapped();
                Assert.Empty(tool.spawnerDataList);

                Icon(screen, "lamp_01").OnHeld(1f);
                Option<DisableSpawnerOption>(tool).OnTapped();
                tool.saveLocallyButton.button.onClick.Invoke();
                PopupText();

                // Entered again, the room takes the saved states: a disabled spawner gets no icon.
                ChallengeManager.Instance.enableSpawnerTweakerTool = false;
                JobsPrefabs.EnterRoom(host, 201);
                screen = JobsPrefabs.EnterRoom(host, 204);
                Assert.True(ChallengeManager.Instance.RoomData.Spawners.First(spawner => spawner.name == "lamp_01").IsDisabled);
                Assert.DoesNotContain(screen.Icons, icon => icon.gameObject.activeSelf && icon.Spawner.name == "lamp_01");
            }
        }
    }
}
