/*
 * Tests sharing a design, a past challenge's best entry, and pinning an image to a chosen board.
 * It reads what the game asks the native bridge to do from captured log lines. LoadWithSharing
 * paints the scene's watermark texture solid red so that its stamp can be found in the saved share
 * image. OpenAWinningDesign builds on it to reach a design info screen whose image has finished
 * loading. NativeCalls reduces each captured bridge line to the method name that follows the first
 * "(".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class SharingJobsTests
    {
        /// <summary>
        /// Opaque pure red; the share test later takes a pixel as watermark when red is above 0.8
        /// and green below 0.3.
        /// </summary>
        static readonly Color32 WatermarkRed = new Color32(255, 0, 0, 255);

        /// <summary>A returning player's game, the scene's blank watermark painted red so that its stamp shows.</summary>
        static void LoadWithSharing(GameHost host)
        {
            PlayerFlows.LoadReturningPlayer(host);
            var watermark = host.EngineObject.GetComponent<EngineConfig>().watermarkImage;
            // Fills every pixel, width times height of them, then Apply uploads the change so that
            // later reads and renders see it.
            watermark.SetPixels32(Enumerable.Repeat(WatermarkRed, watermark.width * watermark.height).ToArray());
            watermark.Apply();
        }

        /// <summary>The native calls the bridge stand-in is asked to make while the action runs.</summary>
        static List<string> NativeCalls(System.Action action)
        {
            // Split breaks on "(", ")" and ",", and [1] is the text between the first "(" and the
            // next of those. For example, "...(showShareOptions, /path)" gives "showShareOptions".
            return PlayerFlows.Logged("[AndroidJava] ", action).Select(line => line.Split('(', ')', ',')[1]).ToList();
        }

        /// <summary>From the feed, a past challenge's info, then its best design's info screen with its image loaded.</summary>
        static DesignInfoScreen OpenAWinningDesign(GameHost host)
        {
            LoadWithSharing(host);
            var info = JobAssets.OpenChallengeInfo(host, 201);
            host.RunUntil(() => info.topDesignsGroup.activeSelf, "the top designs");
            // The first design cell in the top designs grid. Tapping it makes the design info
            // screen the open screen.
            EventSystem.Tap(info.topDesignsGrid.GetComponentInChildren<InfoDesignLayout>().gameObject);
            var screen = (DesignInfoScreen)ScreenManager.Instance.OpenScreen;
            // The image has loaded once its spinner is hidden.
            host.RunUntil(() => !screen.roomImage.spinner.activeSelf, "the design image");
            return screen;
        }

        [Fact]
        public void AWinningDesignIsSharedCroppedAndWatermarkedFromItsInfoScreen()
        {
            using (var host = new GameHost())
            {
                var screen = OpenAWinningDesign(host);
                var calls = PlayerFlows.Logged("[AndroidJava] ", () =>
                {
                    EventSystem.Tap(screen.shareDesignButton.gameObject);
                    // Waits for the button to go disabled and the share file to exist. The two
                    // extra frames let the native share call that follows be logged inside the
                    // capture.
                    host.RunUntil(() => !screen.shareDesignButton.GetComponent<Button>().interactable && File.Exists(Application.persistentDataPath + "/images/shareimage.jpg"), "the share image");
                    EngineLoop.RunFrames(2);
                });
                Assert.Contains(calls, call => call.Contains("(showShareOptions, ") && call.Contains(Application.persistentDataPath + "/images/shareimage.jpg"));
                host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("action_item=share")), "the share logged");

                // The 2x2 size is a placeholder, since LoadImage resizes the texture to the
                // decoded file.
                var shared = new Texture2D(2, 2);
                Assert.True(shared.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/images/shareimage.jpg")));
                // The saved image is 8 pixels wide and two rows shorter, 6 high.
                Assert.Equal(8, shared.width);
                Assert.Equal(8 - 2, shared.height);
                // GetPixel counts from the bottom left, so (7, 5) is the top right corner, where
                // the red watermark sits, and (1, 1) is design. The loose thresholds allow for
                // JPEG loss.
                Color corner = shared.GetPixel(7, 5), rest = shared.GetPixel(1, 1);
                Assert.True(corner.r > 0.8f && corner.g < 0.3f, "watermark " + corner);
                Assert.True(rest.g > 0.8f, "design " + rest);
            }
        }

        [Fact]
        public void ADesignIsSharedOnlyOnceItsImageIsOnTheDeviceAndItsButtonWaitsForTheShareToEnd()
        {
            using (var host = new GameHost())
            {
                var screen = OpenAWinningDesign(host);
                var button = screen.shareDesignButton.GetComponent<Button>();
                // The design image's file on the device is found by converting its URL key to a
                // local path under persistentDataPath.
                string local = Application.persistentDataPath + "/" + AssetManager.ConvertHTTPToLocal(screen.roomImage.textureWrapper.key);
                byte[] image = File.ReadAllBytes(local);
                // With the file gone the tap makes no native call, and the button stays usable.
                File.Delete(local);
                Assert.Empty(NativeCalls(() => EventSystem.Tap(button.gameObject)));
                Assert.True(button.interactable);

                File.WriteAllBytes(local, image);
                EventSystem.Tap(button.gameObject);
                host.RunUntil(() => File.Exists(Application.persistentDataPath + "/images/shareimage.jpg"), "the share image");
                // From the saved image until ShareCompleted is called, the button stays disabled.
                // ShareCompleted re-enables it, and the completion is logged with its platform
                // name.
                Assert.False(button.interactable);
                SharingManager.Instance.ShareCompleted("pinterest");
                Assert.True(button.interactable);
                host.RunUntil(() => GameServer.PixelLog.Any(q => q.Contains("action_item=shareCompleted") && q.Contains("platform=pinterest")), "the completed share logged");
            }
        }

        [Fact]
        public void WithItsObjectPinterestOffersTheBoardsAndPinsTheDesignToTheOneChosen()
        {
            using (var host = new GameHost())
            {
                LoadWithSharing(host);
                // The board and pin answers below are sent with SendMessage to the object found by
                // the name PinterestObject.
                PinterestManager.CreatePinterestObject();

                // A stored user id is set first; with it, pinning makes the board list request as
                // its only native call.
                PlayerPrefs.SetString("PinterestUserId", "pinner");
                var design = new Texture2D(8, 8);
                Assert.Equal(new[] { "GetBoardList" }, NativeCalls(() => PinterestManager.PinItButton("A room", design.EncodeToJPG(100), "https://pin.example/room", design))); // no control in the shipped view
                // Two boards arrive, Rooms listed first and Kitchens second. Rooms is then checked
                // to carry order 1.
                GameObject.Find("PinterestObject").SendMessage("OnGetMyBoardsCallback", "[{\"id\":\"b2\",\"name\":\"Rooms\"},{\"id\":\"b1\",\"name\":\"Kitchens\"}]");
                var boards = (PinterestBoardsPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("A room", boards.imageText.text);
                // Cells are created over frames, and one more frame passes before their names and
                // data are read.
                host.RunUntil(() => boards.GetComponentsInChildren<BoardCell>().Length == 2, "the boards listed");
                EngineLoop.RunFrames(1);
                var rooms = boards.GetComponentsInChildren<BoardCell>().First(cell => cell.nameText.text == "Rooms");
                Assert.Equal(1, ((PinterestBoard)rooms.Data).order);

                // Tapping a board cell makes exactly one native call, the pin creation.
                Assert.Equal(new[] { "CreatePinterestPin" }, NativeCalls(() => EventSystem.Tap(rooms.button.gameObject)));
                // An empty object is answered as the pin's result. Two frames later the message
                // popup names the chosen board.
                GameObject.Find("PinterestObject").SendMessage("OnCreatePinCallback", "{}");
                EngineLoop.RunFrames(2);
                Assert.Equal("Image has been pinned to board \"Rooms\"", ((GenericPopup.Message)PopupManager.Instance.CurrentPopup.Data).text);
            }
        }
    }
}
