/*
 * Drives the game's toaster queue through taps and frame loops, checking which toaster shows and
 * what it says after logging in, signing out or linking an account. Active reads the first Toaster
 * under the effects canvas layer. CloseActive taps that toaster's close button and runs frames
 * until its object is inactive, so the next check sees whatever was queued behind it. The Facebook
 * tests set SPACE_FACEBOOK_USER before logging in and sign the phone's Facebook out in finally, so
 * a failed assertion does not leave the next test logged in.
 */
using System;
using System.Linq;
using com.dalvalin.space;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class ToasterJobsTests
    {
        /// <summary>The toaster showing now, or null.</summary>
        internal static Toaster Active()
        {
            // FirstOrDefault gives null when no toaster sits under the effects layer, which is how
            // callers tell that nothing is showing; with several present, the first in hierarchy
            // order is returned.
            return CanvasLayers.Instance.effects.GetComponentsInChildren<Toaster>().FirstOrDefault();
        }

        /// <summary>Taps the showing toaster's close button; its Close clip ends by removing it and showing the next.</summary>
        internal static void CloseActive()
        {
            var toaster = Active();
            // Active is not checked for null here, so a call with no toaster showing throws; call
            // it only when one is expected.
            EventSystem.Tap(toaster.transform.Find("CloseButton").gameObject);
            // Waits on the captured toaster rather than on Active, because the next queued toaster
            // can appear in the same frames and would make a check on Active ambiguous.
            EngineLoop.RunUntil(() => !toaster.gameObject.activeSelf);
        }

        [Fact]
        public void TheLoginActionsToasterShowsFirstAndTheLoggedOutToasterWaitsItsTurn()
        {
            // The try sits inside the host's using, so the Facebook sign-out in finally runs
            // before the host is disposed.
            using (var host = ProfilePrefabs.Host())
            try
            {
                Environment.SetEnvironmentVariable("SPACE_FACEBOOK_USER", "10001:Ada");
                ProfilePrefabs.LogInWithFacebook(host);
                var login = Assert.IsType<GenericToaster>(Active());
                Assert.Equal("You have 2 new messages", login.text.text);
                Assert.Equal("https://cdn.assets.example/images/storedata/2016/keys_toaster.png", login.imageLoader.textureWrapper.key);

                // Signing out goes through the settings' Facebook edit button and a confirmation
                // popup; buttons[1] is the confirming choice, as the IsLoggedIn check just after
                // shows.
                EventSystem.Tap(SettingsJobsTests.OpenSettings().facebookEditButton.gameObject);
                var confirm = (GenericPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("SIGN OUT OF FACEBOOK", confirm.headerLabel.text);
                EventSystem.Tap(confirm.buttons[1].gameObject);
                Assert.False(FacebookManager.Instance.IsLoggedIn);
                // Ninety frames give the sign-out's toaster the chance to replace the showing one,
                // which the next assertion shows it does not.
                EngineLoop.RunFrames(90);

                // Still the first one: the others queue until it closes by itself, after its time.
                Assert.Same(login, Active());
                host.RunUntil(() => Active() is WelcomeToaster, "the log-in toaster");
                Assert.Equal("Facebook account linked!", ((WelcomeToaster)Active()).textLine1.text);
                // Both the linked and the logged-out greetings are WelcomeToaster, so the wait
                // goes by text to pass the first and reach the second.
                host.RunUntil(() => (Active() as WelcomeToaster)?.textLine1.text == "You have logged out,", "the logged-out toaster");
                var welcome = Assert.IsType<WelcomeToaster>(Active());
                Assert.Equal("You have logged out,", welcome.textLine1.text);
                Assert.Equal(UserManager.UserName, welcome.textLine2.text);
                // The profile image rather than the app icon marks the logged-out greeting; a
                // linked greeting shows the app icon instead.
                Assert.True(welcome.profileImageContainer.activeSelf);
                Assert.False(welcome.appIconContainer.activeSelf);
                Assert.Equal("1", welcome.levelLabel.text);
                CloseActive();
                // The static IsActive flag is false once the last queued toaster closes, showing
                // nothing else was waiting.
                Assert.False(Toaster.IsActive);
            }
            finally
            {
                ProfilePrefabs.SignOutOfThePhonesFacebook();
            }
        }

        [Fact]
        public void SigningInFromTheSettingsWelcomesTheLinkedPlayerByFirstName()
        {
            using (var host = ProfilePrefabs.Host())
            try
            {
                Environment.SetEnvironmentVariable("SPACE_FACEBOOK_USER", "10001:Ada");
                host.LoadToGame();
                EventSystem.Tap(SettingsJobsTests.OpenSettings().facebookEditButton.gameObject);
                host.RunUntil(() => Active() is WelcomeToaster, "the log-in toaster");
                var welcome = (WelcomeToaster)Active();
                // Both lines are compared as one array, so a failure shows the pair; the second
                // line greets by the first name from the fake Facebook user.
                Assert.Equal(new[] { "Facebook account linked!", "Welcome Ada." }, new[] { welcome.textLine1.text, welcome.textLine2.text });
                Assert.True(welcome.appIconContainer.activeSelf);
            }
            finally
            {
                ProfilePrefabs.SignOutOfThePhonesFacebook();
            }
        }

        /// <summary>
        /// Four cases: a newly linked account gets the linked line with the stored first name, or
        /// an empty second line when none is stored; a returning player gets a welcome-back pair; a
        /// returning player with no stored name gets no welcome toaster at all.
        /// </summary>
        [Theory]
        [InlineData(true, "Ada", "Facebook account linked!", "Welcome Ada.")]
        [InlineData(true, null, "Facebook account linked!", "")]
        [InlineData(false, "Ada", "Welcome back,", "Ada!")]
        [InlineData(false, null, null, null)]
        public void TheLogInToasterWaitsForTheLoadingAndGreetsByTheStoredFirstName(bool newlyLinked, string firstName, string line1, string line2)
        {
            using (var host = ProfilePrefabs.Host())
            {
                if (firstName != null) PlayerPrefs.SetString("FirstName", firstName);
                host.Boot();
                // Queued with zero delay while the game is only booted; the 30 frames and the
                // IsActive check show it is held until play reaches GAME mode.
                ToasterManager.DisplayLogInToaster(0f, newlyLinked);
                EngineLoop.RunFrames(30);
                Assert.False(Toaster.IsActive);
                host.Play();
                host.RunUntil(() => Engine.CurrentProcessingMode == Engine.ProcessingMode.GAME, "the engine reaching GAME");
                EngineLoop.RunFrames(30);
                // The login's message toaster was pushed first.
                CloseActive();
                // A null line1 means no welcome toaster follows the message toaster, so the test
                // ends after confirming nothing is showing.
                if (line1 == null)
                {
                    Assert.False(Toaster.IsActive);
                    return;
                }
                var welcome = Assert.IsType<WelcomeToaster>(Active());
                Assert.Equal(new[] { line1, line2 }, new[] { welcome.textLine1.text, welcome.textLine2.text });
                // The app icon shows only for a newly linked account and the profile image only
                // for a returning one.
                Assert.Equal(newlyLinked, welcome.appIconContainer.activeSelf);
                Assert.Equal(!newlyLinked, welcome.profileImageContainer.activeSelf);
            }
        }
    }
}
