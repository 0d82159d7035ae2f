/*
 * Tests for network task behavior on a booted GameHost: a lookup of an unknown user must fail
 * once, before any back-off delay, leaving no active tasks; a texture timeout setting must not
 * stop two downloads from both starting.
 */
using System.Collections.Generic;
using com.dalvalin.space;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class WebTests
    {
        static WebResponseData LogIn(GameHost host)
        {
            WebResponseData login = null;
            // The listener stores the login event's payload, and RunUntil steps the host until it
            // is set.
            EventManager.AddListener(GameEvent.OnLogin, o => login = (WebResponseData)o);
            WebServiceManager.Login();
            host.RunUntil(() => login != null, "the login");
            return login;
        }

        [Fact]
        public void AFetchAnsweredNotFoundFailsAtOnceWithoutRetrying()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                LogIn(host);
                var answers = new List<WebResponseData>();
                float sent = Time.time;

                UserServices.UserLookup(WebServiceManager.UserId + 1000, answers.Add);
                host.RunUntil(() => answers.Count > 0, "the lookup");
                // Frames keep running after the answer so that any retry would add a second
                // answer, which Assert.Single rejects.
                EngineLoop.RunFrames(3 * 30);

                var answer = Assert.Single(answers);
                Assert.False(answer.success);
                Assert.Equal("unknown_user", Util.GetString(answer.data, "error"));
                // Elapsed time under the first back-off delay shows the failure arrived without
                // waiting for a retry.
                Assert.True(Time.time - sent < NetworkTaskManager.NetworkTask.backOffTime[0]);
                Assert.Equal(0, Engine.networkTask.GetNumActiveTasks());
            }
        }

        [Fact]
        public void TheTextureTimeoutSettingLeavesTheRequestLimitAlone()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                Engine.GameData.config["NETWORKTASK_WWWTEXTURE_TIMEOUT"] = 1;
                // Recomputes the limit after the config change, before the downloads are queued.
                Engine.networkTask.SetConcurrentLimit();
                int active = Engine.networkTask.GetNumActiveTasks();

                Engine.networkTask.addDownload(AssetManager.URL + "a.png");
                Engine.networkTask.addDownload(AssetManager.URL + "b.png");
                Assert.Equal(active + 2, Engine.networkTask.GetNumActiveTasks());
            }
        }
    }
}
