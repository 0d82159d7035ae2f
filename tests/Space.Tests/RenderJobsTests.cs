/*
 * Tests the debug overlay's rendering tools inside challenge 204's room: the light tweak panel's
 * edits, its reset toggles and its send to the CMS, the light-probe toggle, the typed light,
 * spawner, camera and color-effect commands, and the profiler overlay. Each test builds its own
 * GameHost in a using block, loads a returning player and enters the room through LoadIntoRoom. It
 * then drives the UI with taps, drags and typed lines through the JobsPrefabs helpers. Results are
 * read from the scene's lights and RenderSettings, from GameServer.CmsSettings, and from a
 * JobsPrefabs.Log opened before the actions.
 */
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Space.Tests
{
    public class RenderJobsTests
    {
        static RoomDesignScreen LoadIntoRoom(GameHost host)
        {
            JobsPrefabs.Load(host);
            // EnterRoom types the debug command c instead of tapping through the feed, and returns
            // only once challenge 204 is current and no longer loading.
            return JobsPrefabs.EnterRoom(host, 204);
        }

        /// <summary>Opens the light tweak panel through its overlay button.</summary>
        static LightTweakPanel OpenLightTweak()
        {
            // Press first pages the overlay to the Rendering category. The panel is then read from
            // the open design screen, so this works only while the room from LoadIntoRoom is open.
            JobsPrefabs.Press("Rendering", "Light Tweak!");
            return ((RoomDesignScreen)Engine.screen.OpenScreen).lightTweakPanel;
        }

        /// <summary>Taps the dropdown, then its option at that index in the list it opens.</summary>
        static void Pick(Dropdown dropdown, int index)
        {
            EventSystem.Tap(dropdown.gameObject);
            // Tapping the dropdown first opens its list. The option is then taken by position as a
            // direct child of the object named Dropdown List.
            EventSystem.Tap(dropdown.transform.Find("Dropdown List").GetChild(index).gameObject);
        }

        [Fact]
        public void LightTweakPanelChangesALightUndoesItRedoesItAndSendsItToTheCms()
        {
            using (var host = new GameHost())
            {
                LoadIntoRoom(host);
                LightTweakPanel panel = OpenLightTweak();
                Assert.True(panel.gameObject.activeSelf);
                // The scene's first light is the one edited. In the dropdown it is option 1,
                // key_light, because option 0 is None, as the next assertion shows.
                Light key = Engine.world.SceneData.lights[0];
                var lightList = panel.lightList.GetComponentInChildren<Dropdown>();
                var value = panel.attribute.GetComponentInChildren<Slider>();
                var info = panel.lightInfo.GetComponent<Text>();
                Assert.Equal(new[] { "None", "key_light", "lamp_light" }, lightList.options.Select(option => option.text));

                float original = key.intensity;
                Pick(lightList, 1);
                // Selecting a light loads its current intensity into the attribute slider, so
                // before any slide the slider shows the original value.
                Assert.Equal(original, value.value);
                Assert.Equal("Shadow : Soft", info.text);
                // Slide turns the target into a horizontal drag proportional to the slider's range
                // and on-screen width. For example, going from 1 to 3 on a 0 to 4 slider that is
                // 400 wide drags (3-1)/4*400 = 200.
                JobsPrefabs.Slide(value, 3f);
                Assert.Equal(3f, key.intensity);
                // Option 1 of the attribute switch points the same slider at shadow strength, so
                // the next slide writes shadowStrength instead of intensity.
                Pick(panel.switchAttributesDrop, 1);
                JobsPrefabs.Slide(value, 0.5f);
                Assert.Equal(0.5f, key.shadowStrength);
                Pick(panel.switchShadowDrop, 1); // a shadow change alone, after the last slide
                Assert.Equal(LightShadows.Hard, key.shadows);
                Pick(panel.environmentDrop, 1);
                // The 0.5 set here is the value the payload's SHScale is expected to carry below.
                JobsPrefabs.Slide(panel.envirionment.GetComponentInChildren<Slider>(), 0.5f);

                // resetLights toggles. The first tap restores the original values and disables
                // sending. The second puts every edit back, shadow type included, so only the
                // edited state can be sent.
                EventSystem.Tap(panel.resetLights.gameObject);
                Assert.Equal(original, key.intensity);
                Assert.False(panel.sendToCMS.interactable);
                EventSystem.Tap(panel.resetLights.gameObject);
                Assert.Equal(3f, key.intensity);
                Assert.Equal(LightShadows.Hard, key.shadows);
                Assert.True(panel.sendToCMS.interactable);

                EventSystem.Tap(panel.sendToCMS.gameObject);
                // The info text reports completion. The request body is then read from the
                // server's record, keyed by endpoint name and challenge id.
                host.RunUntil(() => info.text == "Update CMS Done!", "the CMS answer");
                var sent = GameServer.CmsSettings["UpdateLightSettings/204"];
                Assert.Equal("android", sent["platform"].ToString());
                Assert.Equal(RenderSettings.ambientIntensity.ToString("0.000"), sent["AI"].ToString());
                Assert.Equal("0.500", sent["SHScale"].ToString());
                // The lights field arrives URL-escaped, so it is unescaped before the key light's
                // edited intensity and strength are checked.
                Assert.Contains("\"intensity\":3,\"strength\":0.5,", LightSettingData.JsonUnescapeURL(sent["lights"].ToString()));
                var sentKey = (System.Collections.Generic.Dictionary<string, object>)((System.Collections.Generic.List<object>)MiniJSON.Json.Deserialize(LightSettingData.JsonUnescapeURL(sent["lights"].ToString())))[0];
                // MiniJSON reads whole numbers as long, hence 1L. The hard shadow picked in the
                // dropdown was sent as shadowType 1.
                Assert.Equal(1L, sentKey["shadowType"]);

                // What the CMS keeps comes back as the challenge's light setting, and the level's reflections stay.
                float ambient = RenderSettings.ambientIntensity;
                // Ambient is pushed off and reflection is set to 0.8. The assertions below can
                // then tell that loading the setting restores ambient and leaves reflection alone.
                RenderSettings.ambientIntensity = ambient + 1;
                RenderSettings.reflectionIntensity = 0.8f;
                // The sent body is round-tripped through JSON into a device light setting for the
                // android platform.
                var setting = new DeviceLightSetting(new System.Collections.Generic.Dictionary<string, object> { ["platform"] = "android", ["settings"] = MiniJSON.Json.Deserialize(sent.ToJsonString()) });
                ChallengeManager.Instance.LoadDeviceLightSettings(new ChallengeData { DeviceLightSettings = new[] { setting } });
                // Ambient is compared to three decimals, matching the 0.000 format it was sent in.
                Assert.Equal(ambient, RenderSettings.ambientIntensity, 3);
                Assert.Equal(0.8f, RenderSettings.reflectionIntensity);
            }
        }

        [Fact]
        public void LightingResetTogglesTheEnvironmentAndAFailedSendOpensTheRequestInstead()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                LoadIntoRoom(host);
                LightTweakPanel panel = OpenLightTweak();
                var environment = panel.envirionment.GetComponentInChildren<Slider>();
                float original = RenderSettings.ambientIntensity;
                JobsPrefabs.Slide(environment, 1.5f);
                Assert.Equal(1.5f, RenderSettings.ambientIntensity);
                // resetLighting toggles like resetLights. The first tap restores the original
                // ambient and locks the slider, and the second brings back 1.5.
                EventSystem.Tap(panel.resetLighting.gameObject);
                Assert.Equal(original, RenderSettings.ambientIntensity);
                Assert.False(environment.interactable);
                EventSystem.Tap(panel.resetLighting.gameObject);
                Assert.Equal(1.5f, RenderSettings.ambientIntensity);

                var probes = Engine.game.GetLightProbes();
                // Disable SH also toggles. Off hides the probes and zeroes every coefficient, and
                // on shows them again with non-zero coefficients.
                JobsPrefabs.Press("Rendering", "Disable SH");
                Assert.False(probes.gameObject.activeSelf);
                Assert.All(probes.coefficients, c => Assert.Equal(0f, c));
                JobsPrefabs.Press("Rendering", "Disable SH");
                Assert.True(probes.gameObject.activeSelf);
                Assert.Contains(probes.coefficients, c => c != 0f);

                // With the server stopped the send fails. The panel then reports the failure and
                // opens the request's URL, which the log records as an OpenURL line.
                GameServer.Stop();
                EventSystem.Tap(panel.sendToCMS.gameObject);
                var info = panel.lightInfo.GetComponent<Text>();
                host.RunUntil(() => info.text.StartsWith("send to CMS failed"), "the failed send");
                Assert.True(log.Has("OpenURL http://cms.example:8888/index.php/UpdateLightSettings?challengeId=204"));
            }
        }

        [Fact]
        public void RenderCommandsMoveLightsSpawnersAndTheCameraAndPickColorEffects()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                LoadIntoRoom(host);
                var lights = Engine.world.SceneData.lights;
                // ForceColorFx is static, so it outlives this GameHost. It is cleared in finally
                // even when an assertion fails.
                try
                {
                    JobsPrefabs.Type("light 0,intensity,3");
                    // Typed commands take an index, an attribute and a value. Here + raises the
                    // intensity set to 3 by one, giving the 4 asserted below. The x index and the
                    // - step are checked only through lights[0] ending at 0.55.
                    JobsPrefabs.Type("light 0,intensity,+");
                    JobsPrefabs.Type("light 1,shadow,hard");
                    JobsPrefabs.Type("light x,shadowstrength,-");
                    JobsPrefabs.Type("light 1,setpos,1,2,3");
                    Assert.Equal(4f, lights[0].intensity);
                    Assert.Equal(LightShadows.Hard, lights[1].shadows);
                    Assert.Equal(0.55f, lights[0].shadowStrength, 3);
                    Assert.Equal(new Vector3(1, 2, 3), lights[1].transform.position);

                    // The spawner is found by name in the scene. The camera's rotation is compared
                    // to three decimals because Euler angles read back from a transform need not
                    // be exact.
                    JobsPrefabs.Type("spawner sofa_01,setpos,1,0.5,2");
                    JobsPrefabs.Type("camera setrot,0,90,0");
                    Assert.Equal(new Vector3(1, 0.5f, 2), GameObject.Find("sofa_01").transform.position);
                    Assert.Equal(90f, Engine.game.GetMainCamera().transform.eulerAngles.y, 3);

                    JobsPrefabs.Type("fx warm");
                    // An unknown effect name leaves warm forced and logs the key-not-found
                    // message.
                    JobsPrefabs.Type("fx nope");
                    Assert.Equal("warm", RenderDebugger.ForceColorFx);
                    Assert.True(log.Has("Key not found : nope. options"));
                }
                finally
                {
                    RenderDebugger.ForceColorFx = string.Empty;
                }
            }
        }

        [Fact]
        public void ProfilerOverlayCountsTheRoomFromTheCommandLine()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                LoadIntoRoom(host);
                // The overlay is toggled by a typed method call, and typing the same line again
                // below hides it and clears profilerIsActive.
                JobsPrefabs.Type("ScreenManager.ToggleOverlay(\"ProfilerScreen\")");
                var profiler = Engine.screen.GetOverlay("ProfilerScreen").GetComponent<ProfilerScreen>();
                Assert.True(SpaceGameManager.profilerIsActive);
                // The profile text fills in over frames. The wait holds until the five spawners
                // are counted and the texture memory line no longer reads exactly 0 at the end of
                // a line.
                host.RunUntil(() => profiler.profileText.text.Contains("Spawner Count: 5") && !profiler.profileText.text.Contains("Texture Memory: 0" + System.Environment.NewLine), "the profiler's counts and texture memory");
                string text = profiler.profileText.text;
                Assert.Contains("Light Count: 2", text);
                Assert.Contains("Ram Quality:VeryHigh Ram: 3072", text);
                Assert.Contains("Screen Quality:Medium ScreenRes: 1920x1080", text);
                Assert.Contains("Standard Item Texture Size:512", text);
                Assert.Contains("Challenge BG Size:1024", text);
                // Row turns at most 20 pages looking for this category. It then searches the rows
                // it is showing for PrintMemoryUsage.
                JobsPrefabs.Press("\0", "PrintMemoryUsage");
                Assert.True(log.Has("UnityEngine.Texture2D : "));

                JobsPrefabs.Type("ScreenManager.ToggleOverlay(\"ProfilerScreen\")");
                Assert.False(profiler.gameObject.activeSelf);
                Assert.False(SpaceGameManager.profilerIsActive);
            }
        }

        [Fact]
        public void ProfileTextStaysEmptyWhileTheGameIsLoading()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                // The game is booted but never loaded, so the profiler's text is built before any
                // room exists.
                Assert.Equal(string.Empty, Engine.game.mSpaceProfiler.ConstructProfileText());
            }
        }
    }
}
