/*
 * Tests what the game reports to the local server and log: design-session and other events sent to
 * the pixel host, the attribution SDK's partner id and identity link, breadcrumbs for the crash
 * reporter, and how the client's clock is corrected from the server's time. Pixels parses each
 * recorded query string and keeps those where the key has the value; WaitForPixel runs the host
 * until one exists and returns the first. The clock tests reset CSTime in finally blocks, because
 * its values outlive a game.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using Xunit;

namespace Space.Tests
{
    public class ServicesJobsTests
    {
        /// <summary>The pixel host's recorded events with that parameter value.</summary>
        static NameValueCollection[] Pixels(string key, string value)
        {
            // A query without the key gives null, which never equals a non-null value.
            return GameServer.PixelLog.Select(query => HttpUtility.ParseQueryString(query)).Where(pixel => pixel[key] == value).ToArray();
        }

        static NameValueCollection WaitForPixel(GameHost host, string key, string value)
        {
            host.RunUntil(() => Pixels(key, value).Length > 0, "the pixel " + value);
            // Pixels is read again after the wait, and the earliest match is returned.
            return Pixels(key, value)[0];
        }

        [Fact]
        public void ADesignSessionIsSentToThePixelHostWithThePlayersIds()
        {
            using (var host = new GameHost())
            {
                JobsPrefabs.Load(host);
                JobsPrefabs.EnterRoom(host, 204);
                var start = WaitForPixel(host, "action_item", "design_session_start");
                Assert.Equal("204", start["challenge_id"]);
                Assert.Equal(WebServiceManager.UserId.ToString(), start["user_id"]);
                // The device's unique identifier is sent as unity_id.
                Assert.Equal(SystemInfo.deviceUniqueIdentifier, start["unity_id"]);

                // The back key leaves the room, which ends the session.
                Input.PressKey(KeyCode.Escape);
                var end = WaitForPixel(host, "action_item", "design_session_end");
                Assert.Equal("204", end["challenge_id"]);

                // The room was left empty; the next one starts its own session.
                JobsPrefabs.EnterRoom(host, 201);
                // The second room's session is found by its challenge id alone.
                WaitForPixel(host, "challenge_id", "201");
            }
        }

        [Fact]
        public void KochavaSendsThePartnerIdAndLinksThePlayerOnceAtLogIn()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                host.LoadToGame();
                var kochava = KochavaManager.Instance;
                string deviceId = Kochava.GetKochavaDeviceId();
                var partner = WaitForPixel(host, "action_item", "getPartnerID");
                Assert.Equal(deviceId, partner["deviceid"]);
                // Every pixel recorded so far must carry the device id, not only the partner-id
                // event.
                Assert.All(GameServer.PixelLog.Select(query => HttpUtility.ParseQueryString(query)), pixel => Assert.Equal(deviceId, pixel["kochava_id"]));

                kochava.LinkEvent("43", "facebook");
                // Exactly one identity-link line is logged, and its payload carries the player's
                // user id as covetId.
                Assert.Single(log.Lines, line => line.StartsWith("Kochava identity link"));
                Assert.True(log.Has("Kochava identity link: {\"covetId\":\"" + WebServiceManager.UserId + "\"}"));

                // A second manager logs a duplicate error and leaves the first one as Instance.
                new GameObject("Kochava 2").AddComponent<KochavaManager>();
                Assert.True(log.Has("DUPLICATE MANAGER ERROR"));
                Assert.Same(kochava, KochavaManager.Instance);
            }
        }

        [Fact]
        public void CrashReporterGetsTheBreadcrumbsOfScreensAndCommands()
        {
            using (var host = new GameHost())
            using (var log = new JobsPrefabs.Log())
            {
                JobsPrefabs.Load(host);
                JobsPrefabs.EnterRoom(host, 204);
                // The checked text stops before the uptime value, which changes from run to run.
                Assert.True(log.Has("Crashlytics: [ChallengeManager] - GotoChallenge() Uptime:"));
                Assert.True(log.Has("Crashlytics: [RoomDesignScreen] - open() Uptime:"));
                Assert.True(log.Has("Crashlytics: [ScreenManager] RaiseOnScreenChanged - RoomDesignScreen"));
            }
        }

        [Fact]
        public void ResumingTakesTheServersTime()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                try
                {
                    // A 5000-second error is set so the wait can tell when the server's time has
                    // replaced it; afterwards the error and Now must agree with the real clock to
                    // within two seconds.
                    CSTime.ClockError = 5000;
                    EngineLoop.Pause(true);
                    EngineLoop.Pause(false);
                    host.RunUntil(() => CSTime.ClockError != 5000, "the server's time");
                    Assert.InRange(CSTime.ClockError, -2, 2);
                    Assert.InRange(CSTime.Now - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
                }
                finally
                {
                    // CSTime is static, so the offset and error are reset for the tests that
                    // follow.
                    CSTime.TimeOffset = 0;
                    CSTime.ClockError = 0;
                }
            }
        }

        [Fact]
        public void AClockMoreThanADayOffIsReportedOnceUntilTheGameIsPaused()
        {
            using (var host = new GameHost())
            {
                host.LoadToGame();
                try
                {
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    // A server an hour behind gives an error of about +3600, so ClockError is the
                    // client's time minus the server's.
                    CSTime.ServerTimeRecieved(now - 3600);
                    Assert.InRange(CSTime.ClockError, 3598, 3602);
                    // Two days behind is more than a day off and is reported with 172800 seconds.
                    // The three-days-ahead reading after it sends no second report but still sets
                    // ClockError to about -259200 (3 × 86400).
                    CSTime.ServerTimeRecieved(now - 2 * 86400);
                    CSTime.ServerTimeRecieved(now + 3 * 86400);
                    var report = WaitForPixel(host, "error", "UserTimeIsOff");
                    Assert.Equal("seconds", report["error_type"]);
                    Assert.InRange(int.Parse(report["value"]), 172798, 172802);
                    EngineLoop.RunFrames(10);
                    Assert.Single(Pixels("error", "UserTimeIsOff"));
                    Assert.InRange(CSTime.ClockError, -259202, -259198);
                    // Pausing and resuming allows another report, so the next reading more than a
                    // day off sends a second pixel.
                    EngineLoop.Pause(true);
                    EngineLoop.Pause(false);
                    CSTime.ServerTimeRecieved(now - 2 * 86400);
                    host.RunUntil(() => Pixels("error", "UserTimeIsOff").Count() == 2, "the report after the pause");
                }
                finally
                {
                    CSTime.ClockError = 0;
                }
            }
        }
    }
}
