/*
 * Drives the account and advanced settings popups by tapping through a loaded game, as a player
 * would. The tests cover the notification switch, which must survive a restart, and the device
 * details in the support mail. They also cover clearing the cache from both popups, and unlinking
 * an account for a guest and for a linked player. OpenSettings reaches the popup through the
 * profile; OpenAdvancedSettings builds on it, and PressUnlink taps an unlink button and confirms.
 * Each test keeps its host in a using block, so the game is torn down even when an assert fails.
 */
using System;
using System.IO;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class SettingsJobsTests
    {
        /// <summary>The account settings, from the footer's profile button and the profile's settings button.</summary>
        internal static AccountSettingsPopup OpenSettings()
        {
            // The popup only becomes the popup manager's current popup after a frame has run. The
            // cast throws InvalidCastException if some other popup is on top.
            ProfilePrefabs.Tap(ProfilePrefabs.OpenProfile(), "SettingsButton");
            EngineLoop.RunFrames(1);
            return (AccountSettingsPopup)PopupManager.Instance.CurrentPopup;
        }

        static AdvancedSettingsPopup OpenAdvancedSettings()
        {
            // The advanced popup is opened from inside the account settings popup, so it needs one
            // more frame before it is current.
            ProfilePrefabs.Tap(OpenSettings(), "AdvancedSettingsButton");
            EngineLoop.RunFrames(1);
            return (AdvancedSettingsPopup)PopupManager.Instance.CurrentPopup;
        }

        [Fact]
        public void NotificationsTurnedOffInTheSettingsStayOffAtTheNextStartAndSupportMailCarriesTheDevice()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var settings = OpenSettings();
                // A fresh guest starts unlinked, with notifications on and some already scheduled.
                // The switch below is checked against this starting state.
                Assert.Equal("Version " + Application.version, settings.versionLabel.text);
                Assert.Equal("Designer ID - " + UserManager.UserId, settings.designerIDLabel.text);
                Assert.Equal("Not Linked", settings.facebookStatusText.text);
                Assert.Equal("On", settings.notificationStatusText.text);
                Assert.NotEmpty(Engine.notification.utManager.ScheduledNotifications);

                // Switching off writes 0 to the Notification preference and empties the scheduled
                // list at once, with no frames run.
                EventSystem.Tap(settings.notificationButton.gameObject);
                Assert.Equal("Off", settings.notificationStatusText.text);
                Assert.Equal(0, PlayerPrefs.GetInt("Notification"));
                Assert.Empty(Engine.notification.utManager.ScheduledNotifications);

                // Logged collects the log lines with the given prefix while the tap runs.
                // Assert.Single demands exactly one support mail, and the checks that follow read
                // the version label, user id, device model and OS from its text.
                string mail = Assert.Single(PlayerFlows.Logged("EtceteraAndroid e-mail to " + GameConstants.Strings.SupportFeedbackEmail, () => EventSystem.Tap(settings.contactSupportButton.gameObject)));
                Assert.Contains(VersionManager.GetVersionLabel(), mail);
                Assert.Contains(UserManager.UserId.ToString(), mail);
                Assert.Contains(SystemInfo.deviceModel, mail);
                Assert.Contains(SystemInfo.operatingSystem, mail);

                // After the restart the off state can only come from what was stored, since the
                // settings popup is opened anew.
                ProfilePrefabs.Restart(host);
                Assert.False(Engine.notification.NotificationEnabled());
                Assert.Empty(Engine.notification.utManager.ScheduledNotifications);
                settings = OpenSettings();
                Assert.Equal("Off", settings.notificationStatusText.text);
                EventSystem.Tap(settings.notificationButton.gameObject);
                Assert.Equal("On", settings.notificationStatusText.text);
                Assert.True(Engine.notification.NotificationEnabled());
            }
        }

        [Fact]
        public void ClearingTheCachesDeletesTheCachedFolders()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                // The cache folder under persistentDataPath, with a trailing slash; it exists once
                // a game has loaded.
                string gamedata = Application.persistentDataPath + "/gamedata/";
                Assert.True(Directory.Exists(gamedata));
                // The account popup's button deletes the folder before the tap returns, because
                // the assert follows without running any frames.
                ProfilePrefabs.Tap(OpenSettings(), "ClearCacheButton");
                Assert.False(Directory.Exists(gamedata));

                // The folder is made again so that the advanced popup's clearing has something to
                // remove.
                Directory.CreateDirectory(gamedata);
                ProfilePrefabs.Tap(PopupManager.Instance.CurrentPopup, "CloseButton");
                Assert.Null(PopupManager.Instance.CurrentPopup);
                var advanced = OpenAdvancedSettings();
                // One frame after the tap, the button is already disabled for as long as the
                // clearing runs.
                EventSystem.Tap(advanced.cleanCacheButton.gameObject);
                EngineLoop.RunFrames(1);
                Assert.False(advanced.cleanCacheButton.interactable);
                // RunUntil polls the condition, naming the wait in its failure, with a limit of 5.
                host.RunUntil(() => advanced.cacheText.text == "DONE", "the clearing", 5);
                Assert.False(Directory.Exists(gamedata));
                // After the clearing, GameCache no longer reports that a clear is due.
                Assert.False(GameCache.ShouldClear());
                // The label goes from DONE back to CLEAR CACHE, and only then is the button usable
                // again.
                host.RunUntil(() => advanced.cacheText.text == "CLEAR CACHE", "the button back", 5);
                Assert.True(advanced.cleanCacheButton.interactable);
                ProfilePrefabs.Tap(advanced, "CloseButton");
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
        }

        [Fact]
        public void UnlinkingFacebookResetsTheGameSignedOutOrSaysItCouldNot()
        {
            // A guest's account has no link to break: the server refuses it, and the game says so and stays as it was.
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                // The guest's id is kept to show that the refused unlink did not reset or replace
                // the player.
                int guest = UserManager.UserId;
                PressUnlink(OpenSettings(), "UnlinkFacebookButton");
                // The failure is shown as a GenericPopup headed OOPS, and the game stays in GAME
                // mode.
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is GenericPopup message && message.headerLabel.text == "OOPS", "the failure message");
                Assert.Equal(Engine.ProcessingMode.GAME, Engine.CurrentProcessingMode);
                Assert.Equal(guest, UserManager.UserId);
            }

            // The using statement wraps the whole try/finally. The sign-out in the finally
            // therefore runs before the host is disposed, even when an assert throws.
            using (var host = ProfilePrefabs.Host())
            try
            {
                // The phone's Facebook app is signed in: the new player logs in with it.
                Environment.SetEnvironmentVariable("SPACE_FACEBOOK_USER", "10001:Ada");
                ProfilePrefabs.LogInWithFacebook(host);
                var settings = OpenSettings();
                Assert.Equal("Linked: Ada", settings.facebookStatusText.text);
                Assert.Equal("SIGN OUT", settings.facebookEditButtonText.text);
                // Leaves the settings popup so that the next OpenSettings call, inside
                // OpenAdvancedSettings, starts again from the profile.
                ProfilePrefabs.Back();

                // A reset is seen as a new LoadingManager replacing this instance, so the current
                // one is captured first.
                var loader = LoadingManager.Instance;
                PressUnlink(OpenAdvancedSettings(), "breakFacebookButton");
                host.RunUntil(() => LoadingManager.Instance != null && LoadingManager.Instance != loader, "the reset");
                // Unlinking deletes the stored account id and first name and puts the engine into
                // LOADING.
                Assert.False(PlayerPrefs.HasKey("FacebookID"));
                Assert.False(PlayerPrefs.HasKey("FirstName"));
                Assert.Equal(Engine.ProcessingMode.LOADING, Engine.CurrentProcessingMode);
            }
            finally
            {
                ProfilePrefabs.SignOutOfThePhonesFacebook();
            }
        }

        /// <summary>The popup's unlink button, then UNLINK in the confirmation.</summary>
        static void PressUnlink(PopupBase settings, string unlinkButton)
        {
            ProfilePrefabs.Tap(settings, unlinkButton);
            EngineLoop.RunFrames(1);
            // The cast fails if the tap opened anything but a GenericPopup. The header check makes
            // sure it is the confirmation and not some other message.
            var confirm = (GenericPopup)PopupManager.Instance.CurrentPopup;
            Assert.Equal("ARE YOU SURE?", confirm.headerLabel.text);
            EventSystem.Tap(confirm.buttons[1].gameObject);
        }
    }
}
