/*
 * Tests the player's own profile screen and another designer's profile against the local game
 * server, driving the UI through taps and typed text. ServerUser reads the player's record back
 * from the server, so a test can check what was stored and not only what the client shows. The
 * tests cover renaming when the name is accepted, refused, blank or sent while offline; an album
 * picture whose upload fails and is sent at the next start; and following, unfollowing and
 * reporting another designer. Steps use ProfilePrefabs.Restart and GameServer.Stop and Start, so
 * engine and server state carry from one step to the next within a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.dalvalin.space;
using Space.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Space.Tests
{
    public class ProfileJobsTests
    {
        static Dictionary<string, object> ServerUser(GameHost host)
        {
            string json = null;
            // json starts null, so the wait below ends only once the callback has stored a reply.
            UserServices.User(reply => json = reply);
            host.RunUntil(() => json != null, "the player's data");
            return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
        }

        /// <summary>Types a name into the profile's name field and ends the edit.</summary>
        static void TypeName(ProfileScreen screen, string name)
        {
            // Typing goes through the event system on the input's game object, so the screen's
            // edit handling runs as it would for a player.
            EventSystem.Type(screen.userNameInput.gameObject, name);
        }

        [Fact]
        public void MyProfileShowsTheDesignsIEnteredAndRenamesMe()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                ProfilePrefabs.SubmitDesign(host, 204, 1008);
                // The restart means the entry has to come back from the server at the next start
                // and not from memory.
                ProfilePrefabs.Restart(host);
                // The wait needs both the key and a non-null value, because the key alone could be
                // present with a null entry.
                host.RunUntil(() => UserManager.myEntries.TryGetValue(204, out var e) && e != null, "my entries");
                var entry = UserManager.GetMyEntryData(204);
                Assert.Equal(new[] { 1008 }, entry.items);
                // Same rather than Equal: the entry's profile must be the very MyProfile object,
                // not a copy with equal values.
                Assert.Same(UserManager.MyProfile, entry.profile);

                var screen = ProfilePrefabs.OpenProfile();
                // The unread mail opened the mail tab; the profile tab opens on my designs.
                ProfilePrefabs.Tap(InboxJobsTests.Header(screen), "menuTabGroup/ProfileTab");
                // Two frames let the tab switch fill the designs scroll before it is searched.
                EngineLoop.RunFrames(2);
                var design = screen.uiScroll.Scroll.content.GetComponentInChildren<DesignButton>();
                Assert.Same(entry, design.Data);
                // The key starts with the entry id followed by an underscore, so the render of
                // another entry cannot match by prefix: "12_" does not match a key beginning
                // "123_".
                Assert.StartsWith("https://cdn.assets.example/renders/" + entry.challengeEntryId + "_", design.imageLoader.textureWrapper.key);

                string oldName = UserManager.UserName;
                TypeName(screen, "Ada Lovelace");
                // The wait reads the name stored on the server, so it proves the rename reached
                // the server and not just the label.
                host.RunUntil(() => Util.GetString(Util.GetDict(ServerUser(host), "profile"), "name") == "Ada Lovelace", "the new name on the server");
                Assert.Equal("Ada Lovelace", UserManager.UserName);
                // Passing true includes inactive labels, so the old name hidden anywhere on the
                // screen still fails the test.
                Assert.DoesNotContain(screen.GetComponentsInChildren<UnityEngine.UI.Text>(true), label => label.text == oldName);
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
        }

        [Fact]
        public void ANameTheServerRefusesShowsItsMessageAndTheOldNameComesBack()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var screen = ProfilePrefabs.OpenProfile();
                const string oldName = "Ada";
                TypeName(screen, oldName);
                // The first name has to be stored on the server before the refused rename, so
                // there is a known name to come back to.
                host.RunUntil(() => Util.GetString(Util.GetDict(ServerUser(host), "profile"), "name") == oldName, "the first name on the server");

                // Only letters, digits and spaces stay in the field; Maple is another designer's name.
                TypeName(screen, "Ma-ple!");
                // The field keeps only letters, digits and spaces, so "Ma-ple!" becomes the
                // filtered name at once, before the server answers; the refusal then brings back
                // the earlier name.
                Assert.Equal("Maple", UserManager.UserName);
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is GenericPopup, "the refusal");
                var popup = (GenericPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("NAME UNAVAILABLE", popup.headerLabel.text);
                Assert.Equal("Another designer already uses the name Maple.", popup.bodyLabel.text);
                Assert.Equal(oldName, UserManager.UserName);
                Assert.Equal(oldName, screen.userNameInput.text);
                // The popup's first button closes it.
                EventSystem.Tap(popup.buttons[0].gameObject);
                Assert.Null(PopupManager.Instance.CurrentPopup);

                // A blank entry puts the name back and sends nothing.
                TypeName(screen, "   ");
                // A name made only of spaces counts as blank, so the field reverts straight away
                // with no server round trip.
                Assert.Equal(oldName, screen.userNameInput.text);

                // Without the server the name comes back with the default message.
                GameServer.Stop();
                TypeName(screen, "Bea");
                host.RunUntil(() => PopupManager.Instance.CurrentPopup is GenericPopup, "the failure");
                Assert.Equal("UNABLE TO CHANGE NAME", ((GenericPopup)PopupManager.Instance.CurrentPopup).headerLabel.text);
                Assert.Equal(oldName, UserManager.UserName);
            }
        }

        [Fact]
        public void AProfileImageThatFailedToUploadIsKeptAndUploadedAtTheNextStart()
        {
            // The try wraps the using block, so the album variable is cleared even when an
            // assertion fails; otherwise it would carry over into later tests in the same process.
            using (var host = ProfilePrefabs.Host())
            try
            {
                host.LoadToGame();
                // The picture the player picks in the phone's album.
                string picture = Path.Combine(host.DataDir, "album.png");
                // A 64 by 32 picture; the checks below expect it cut to a 32 by 32 square, the
                // length of its shorter side.
                File.WriteAllBytes(picture, new Texture2D(64, 32).EncodeToPNG());
                Environment.SetEnvironmentVariable("SPACE_ALBUM_PICTURE", picture);
                var screen = ProfilePrefabs.OpenProfile();
                // Settling first lets earlier requests finish while the server is up, so only the
                // picture upload meets the stopped server.
                Settle(host);
                GameServer.Stop();
                // The picked picture is kept at persistentDataPath/profileImages/<user id>.jpg;
                // the file still being there after the failed upload is what the next start sends.
                string saved = Path.Combine(Application.persistentDataPath, "profileImages", UserManager.UserId + ".jpg");
                ProfilePrefabs.Tap(screen, "ProfileImageButton");
                host.RunUntil(() => File.Exists(saved), "the picked picture");
                var square = (Texture2D)UserManager.Instance.profileTexture.texture;
                Assert.Equal(new[] { 32, 32 }, new[] { square.width, square.height });
                Assert.Same(square, screen.profileImage.image.texture);
                Assert.True(UserManager.Instance.ProfilePicPending);
                // ProfilePicPending is true while the upload runs and false once it has failed;
                // the uploaded flag stays 0 and the profile image stays empty.
                host.RunUntil(() => !UserManager.Instance.ProfilePicPending, "the failed upload");
                Assert.True(File.Exists(saved));
                Assert.Equal(0, PlayerPrefs.GetInt("UserImageUploaded"));
                Assert.Equal(string.Empty, UserManager.MyProfile.image);

                // A fresh server: the player it makes has finished the old tutorial on this device.
                GameServer.Start(new Uri(host.ServerUrl).Port);
                PlayerPrefs.SetInt(TutorialManager.kLegacyTutorial, 1);
                ProfilePrefabs.Restart(host);
                host.RunUntil(() => PlayerPrefs.GetInt("UserImageUploaded") == 1, "the upload at the next start");
                Assert.StartsWith("https://cdn.assets.example/profiles/" + UserManager.UserId, UserManager.MyProfile.image);
                Assert.Equal(UserManager.MyProfile.image, Util.GetString(Util.GetDict(ServerUser(host), "profile"), "image"));
                // The profile shows the uploaded picture.
                screen = ProfilePrefabs.OpenProfile();
                // The wait looks for a Texture2D 32 wide, the size of the cropped picture.
                host.RunUntil(() => screen.profileImage.image.texture is Texture2D shown && shown.width == 32, "the uploaded picture");
                Assert.Equal(UserManager.MyProfile.image, screen.profileImage.textureWrapper.key);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SPACE_ALBUM_PICTURE", null);
            }
        }

        /// <summary>Waits until every web request sent so far has been answered.</summary>
        static void Settle(GameHost host)
        {
            // Zero active tasks means every request sent so far has been answered, though a later
            // step can still start new ones.
            host.RunUntil(() => Engine.networkTask.GetNumActiveTasks() == 0, "the requests");
        }

        [Fact]
        public void AnotherDesignersProfileIsLookedUpFollowedUnfollowedAndReported()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var maple = UserManager.GetUser(500);
                var board = VotingJobsTests.OpenLeaderboards(host).GetLeaderScroll("TOP").grid;
                // User 500's profile is opened by tapping their row on the TOP leaderboard.
                EventSystem.Tap(board.Instances.First(row => ((LeaderboardData)row.Data).userId == 500).gameObject);
                var screen = (ForeignProfileScreen)ScreenManager.Instance.OpenScreen;
                // The lookup starts when the screen opens, so it is already pending before the
                // host runs.
                Assert.True(maple.LookupPending);
                host.RunUntil(() => !maple.LookupPending, "the lookup");
                EngineLoop.RunFrames(2);
                Assert.Equal("Maple", screen.profileGroup.userName.text);
                Assert.Equal("FOLLOW", screen.followButtonLabel.text);
                Assert.Equal(0, maple.social.followers);
                Assert.Contains(201, maple.entries.Select(c => c.id));

                EventSystem.Tap(screen.followButtonBG.gameObject);
                // The label changes to FOLLOWING at the tap, before the server answers.
                Assert.Equal("FOLLOWING", screen.followButtonLabel.text);
                host.RunUntil(() => !maple.FollowPending, "the follow");
                // The followed flag and follower count come from a lookup, so details are fetched
                // again after each follow change.
                UserManager.Instance.FetchUserDetails(maple);
                host.RunUntil(() => !maple.LookupPending, "the lookup");
                Assert.True(maple.social.followed);
                Assert.Equal(1, maple.social.followers);

                EventSystem.Tap(screen.followButtonBG.gameObject);
                host.RunUntil(() => !maple.FollowPending, "the unfollow");
                UserManager.Instance.FetchUserDetails(maple);
                host.RunUntil(() => !maple.LookupPending, "the lookup");
                Assert.False(maple.social.followed);
                Assert.Equal("FOLLOW", screen.followButtonLabel.text);

                ProfilePrefabs.Tap(screen, "ReportButton");
                var report = (ReportUserPopup)PopupManager.Instance.CurrentPopup;
                ProfilePrefabs.Tap(report, "UsernameButton");
                ProfilePrefabs.Tap(report, "ProfilePictureButton");
                // Both reasons are ticked; the name reason's icon shows the checked square.
                Assert.Equal(GameConstants.Icons.SquareCheck, report.nameIcon.text);
                // Logged collects only lines with that prefix, and only while the submit and its
                // requests run, so any engine error during the report fails the test.
                Assert.Empty(PlayerFlows.Logged("<color=orange>ENGINE : Error", () =>
                {
                    ProfilePrefabs.Tap(report, "SubmitButton");
                    Settle(host);
                }));
                var message = (GenericPopup)PopupManager.Instance.CurrentPopup;
                Assert.Equal("REPORT SUBMITTED", message.headerLabel.text);
            }
        }
    }
}
