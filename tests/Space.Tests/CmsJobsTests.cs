/*
 * Exercises the spawner tweaker in room 204. Holding a spawner's icon opens the SpawnerTool, whose
 * options disable a spawner or flip its required flag. Saving locally fills the challenge's
 * SpawnerData, and saving to the CMS sends the edits to GameServer and records them as the
 * challenge's OriginalSpawnerData. The helpers load and enter the room, find an icon or the single
 * option of a type, and read the current popup before answering it.
 */
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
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
            // The flag is set after loading and before EnterRoom, so the room is entered with the
            // tweaker already on.
            JobsPrefabs.Load(host);
            ChallengeManager.Instance.enableSpawnerTweakerTool = true;
            return JobsPrefabs.EnterRoom(host, 204);
        }

        static DecorIcon Icon(RoomDesignScreen screen, string spawner)
        {
            // First throws when no icon's spawner has that name.
            return screen.Icons.First(icon => icon.Spawner.name == spawner);
        }

        /// <summary>Holds the spawner's icon, which opens the spawner tool.</summary>
        static void Hold(RoomDesignScreen screen, string spawner)
        {
            Icon(screen, spawner).OnHeld(1f); // no control in the shipped view
        }

        static T Option<T>(SpawnerTool tool) where T : SpawnerToolOption
        {
            // Single throws unless the tool lists exactly one option of type T.
            return tool.listOfOptions.OfType<T>().Single();
        }

        static string PopupText()
        {
            // The cast expects a GenericPopup to be open. Tapping its first button after reading
            // the text answers it, so the next step does not find it still open.
            var popup = (GenericPopup)PopupManager.Instance.CurrentPopup;
            string text = popup.headerLabel.text + ": " + popup.bodyLabel.text;
            EventSystem.Tap(popup.buttons[0].button.gameObject);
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

                Hold(screen, "sofa_01");
                Assert.True(tool.gameObject.activeSelf);
                // An enabled spawner's disable option reads D. After disabling, the same option
                // reads E, as the second test shows.
                Assert.Equal("D", Option<DisableSpawnerOption>(tool).buttonText.text);
                EventSystem.Tap(Option<DisableSpawnerOption>(tool).gameObject);
                Hold(screen, "rug_01");
                // The rug's flag is read before the tap because the option flips it either way.
                // Only the change is asserted.
                bool rugRequired = Icon(screen, "rug_01").Spawner.IsRequired;
                EventSystem.Tap(Option<RequiredSpawnerState>(tool).gameObject);
                Assert.True(Icon(screen, "sofa_01").Spawner.IsDisabled);
                Assert.NotEqual(rugRequired, Icon(screen, "rug_01").Spawner.IsRequired);

                EventSystem.Tap(tool.saveLocallyButton.button.gameObject);
                Assert.Equal("CMS SUCCESS: Saved locally!", PopupText());
                // Local saving lists the two edited spawners in the order they were edited.
                // OriginalSpawnerData stays empty until the CMS push succeeds.
                Assert.Equal(new[] { "sofa_01", "rug_01" }, challenge.SpawnerData.Select(data => data.spawnerName));
                Assert.Empty(challenge.OriginalSpawnerData);

                EventSystem.Tap(tool.saveToCMSButton.button.gameObject);
                // The CMS answer arrives over frames, so the test waits for its popup.
                host.RunUntil(() => PopupManager.Instance.CurrentPopup != null, "the CMS answer");
                Assert.StartsWith("CMS SUCCESS", PopupText());
                // The recorded request is keyed by the update's name and the challenge id.
                var sent = GameServer.CmsSettings["UpdateSpawnerSettings/204"];
                Assert.Equal(WebServiceManager.UserId.ToString(), sent["userId"].ToString());
                Assert.Equal("sofa_01", sent["spawners"][0]["spawnerName"].ToString());
                // ToJsonString shows the flag was sent as the JSON boolean true rather than as a
                // string.
                Assert.Equal("true", sent["spawners"][0]["isDisabled"].ToJsonString());
                // After a successful push, both sent entries become the originals. With nothing
                // left to differ, the CMS button is no longer interactable.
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

                // Pushing before any edit is refused with a popup, and no request reaches the
                // server.
                EventSystem.Tap(tool.saveToCMSButton.button.gameObject);
                Assert.Equal("CMS ERROR: Same as CMS data. Not pushing!!!", PopupText());
                Assert.False(GameServer.CmsSettings.ContainsKey("UpdateSpawnerSettings/204"));

                Hold(screen, "chair_01");
                EventSystem.Tap(Option<DisableSpawnerOption>(tool).gameObject);
                // Holding chair_01 again shows the option in its disabled state, E. Tapping it
                // re-enables the spawner, and its entry is removed rather than kept as an
                // unchanged record, leaving the list empty.
                Hold(screen, "chair_01");
                Assert.Equal("E", Option<DisableSpawnerOption>(tool).buttonText.text);
                EventSystem.Tap(Option<DisableSpawnerOption>(tool).gameObject);
                Assert.Empty(tool.spawnerDataList);

                Hold(screen, "lamp_01");
                EventSystem.Tap(Option<DisableSpawnerOption>(tool).gameObject);
                EventSystem.Tap(tool.saveLocallyButton.button.gameObject);
                PopupText();

                // Entered again, the room takes the saved states: a disabled spawner gets no icon.
                ChallengeManager.Instance.enableSpawnerTweakerTool = false;
                // Room 201 is entered first so that room 204 is entered afresh, without the
                // tweaker, and reads the locally saved states.
                JobsPrefabs.EnterRoom(host, 201);
                screen = JobsPrefabs.EnterRoom(host, 204);
                Assert.True(ChallengeManager.Instance.RoomData.Spawners.First(spawner => spawner.name == "lamp_01").IsDisabled);
                // Only active icons count, so an inactive icon left for lamp_01 would still pass.
                Assert.DoesNotContain(screen.Icons, icon => icon.gameObject.activeSelf && icon.Spawner.name == "lamp_01");
            }
        }
    }
}
