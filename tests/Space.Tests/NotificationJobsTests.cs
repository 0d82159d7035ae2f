/*
 * Tests how the engine schedules local notifications after a returning player's game loads.
 * Scheduled looks a notification up by its integer id in the manager's scheduled list, and
 * AssertDueIn checks its due time against the real UTC clock. The first test checks the three
 * reminders set at load, then follows the badge as mail is fetched and the daily allowance is
 * claimed. The second calls the challenge, voting and series schedulers directly and ends by
 * cancelling everything.
 */
using System;
using System.Linq;
using com.dalvalin.space;
using UnityEngine.EventSystems;
using UTNotifications;
using Xunit;

namespace Space.Tests
{
    public class NotificationJobsTests
    {
        static ReceivedNotification Scheduled(int id)
        {
            // Gives null when nothing with that id is scheduled. SingleOrDefault throws if two
            // notifications share the id, so a scheduler that added rather than replaced by id
            // would fail here.
            return Engine.notification.utManager.ScheduledNotifications.SingleOrDefault(n => n.id == id);
        }

        static void AssertDueIn(ReceivedNotification notification, long seconds)
        {
            // Allows five seconds early to one second late, because time passes between scheduling
            // and this check; a 3-day reminder (259200 s) passes with 259195 to 259201 seconds
            // left.
            Assert.InRange((notification.due - DateTime.UtcNow).TotalSeconds, seconds - 5, seconds + 1);
        }

        [Fact]
        public void GameLoadSchedulesTheRemindersAndTheBadgeFollowsTheInbox()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                // The reminders are due at 3, 14 and 28 days; days * 86400L turns each into
                // seconds as a long, so 14 days gives 1209600.
                foreach (var (type, days) in new[] { (NotificationType.MISSING_YOUR_DESIGN_3, 3), (NotificationType.MISSING_YOUR_DESIGN_14, 14), (NotificationType.MISSING_YOUR_DESIGN_28, 28) })
                {
                    var reminder = Scheduled((int)type);
                    Assert.Equal("We Miss Your Designs", reminder.title);
                    AssertDueIn(reminder, days * 86400L);
                    Assert.Equal(1, reminder.badgeNumber);
                }
                // No allowance notification exists yet; one is only expected after the allowance
                // mail is claimed below.
                Assert.Null(Scheduled((int)NotificationType.ALLOWANCE));

                // The debug overlay's badge number toggle.
                EventSystem.Tap(JobsPrefabs.Row<DebugButton>("Notification", "_MatchBadgeNumber").button.gameObject);
                MailManager.Instance.FetchMail();
                // Runs the host until the fetch is no longer pending, so the badge is read only
                // after the inbox is filled.
                host.RunUntil(() => !MailManager.Instance.FetchPending, "the inbox");
                Assert.Equal(2, Engine.notification.utManager.Badge);

                var allowance = MailManager.Instance.inbox.Single(m => m.MessageType == MailData.Type.daily_allowance);
                MailManager.Instance.ReadMail(allowance, null);
                host.RunUntil(() => allowance.is_read, "the claim");
                // Claiming the allowance brings the badge from two down to one.
                Assert.Equal(1, Engine.notification.utManager.Badge);
                var daily = Scheduled((int)NotificationType.ALLOWANCE);
                Assert.Equal("Daily Reward Delivered", daily.title);
                // The daily notification falls at 9 o'clock local time and within the next two
                // days.
                Assert.Equal(9, daily.due.ToLocalTime().Hour);
                Assert.InRange((daily.due - DateTime.UtcNow).TotalDays, 0, 2);
            }
        }

        [Fact]
        public void ChallengeAndSeriesNotificationsAreDueFromTheirTimesAndCancelledById()
        {
            using (var host = ProfilePrefabs.Host())
            {
                host.LoadToGame();
                var notifications = Engine.notification;
                var live = ChallengeManager.Instance.GetChallengeByID(204);
                notifications.ScheduleChallengeEndingNotification(live);
                AssertDueIn(Scheduled(204), live.EndTime - CSTime.Now - 3600);
                Assert.StartsWith(live.Title + " is about to end.", Scheduled(204).text);

                // It replaces the ending one: both go by the challenge's id.
                notifications.ScheduleVotingFinishedNotification(live);
                Assert.Equal("Voting Complete", Scheduled(204).title);
                AssertDueIn(Scheduled(204), live.VoteEndTime - CSTime.Now + UserManager.UserId % 100);
                notifications.CancelNotification(204);
                Assert.Null(Scheduled(204));

                // A challenge already over, or a series already begun, is not announced.
                var over = ChallengeManager.Instance.GetChallengeByID(201);
                notifications.ScheduleChallengeEndingNotification(over);
                notifications.ScheduleVotingFinishedNotification(over);
                notifications.ScheduleSeriesNotification();
                var series = Engine.GameData.seriesList[0];
                Assert.Null(Scheduled(201));
                Assert.Null(Scheduled(series.id));

                series.beginTime = CSTime.Now + 7200;
                notifications.ScheduleSeriesNotification();
                Assert.Equal("Series Begins", Scheduled(series.id).title);
                AssertDueIn(Scheduled(series.id), 7200);

                notifications.CancelAllNotifications();
                Assert.Empty(notifications.utManager.ScheduledNotifications);
                Assert.Equal(0, notifications.utManager.Badge);
            }
        }
    }
}
