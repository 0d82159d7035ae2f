/*
 * Schedules and cancels local notifications and keeps the app icon badge in step with the mail
 * inbox. Init creates the notification backend only on mobile and fills a table of notification
 * templates keyed by id. On other platforms the backend stays null, and the scheduling, cancelling
 * and badge methods return early. When the game-loaded event fires, config values replace the
 * field defaults, mail events are hooked up, and the missed-design and series notifications are
 * queued. Challenge, voting and daily-allowance notifications are scheduled as their data arrives,
 * and Deinit unhooks the handlers.
 */
using UnityEngine;
using UTNotifications;
using System.Collections.Generic;
namespace com.dalvalin.space
{
    public class NotificationManager : BaseManager
    {
        /// <summary>
        /// Null on non-mobile platforms; most methods test this field first and do nothing when it
        /// is null.
        /// </summary>
        public UTNotifications.Manager utManager;
        /// <summary>
        /// Keys are the integer values of NotificationType; ScheduleNotification and
        /// CancelNotification look templates up by casting the enum.
        /// </summary>
        private Dictionary<int, HomeNofication> homeNotifications;
        public int mDailyAllowanceHour = 8;
        /// <summary>
        /// Upper bound, in seconds, of the per-user offset added to the daily allowance time:
        /// UserId % spread gives a value from 0 to spread minus 1.
        /// </summary>
        public int mDailyAllowanceSpread = 3600;
        public int mVotingFinishedDelay = 3600;
        public int mVotingFinishedSpread = 3600;
        /// <summary>
        /// Only its Ticks are used, as an offset from midnight; SetDailyAllowanceTime builds it
        /// from a default DateTime plus seconds.
        /// </summary>
        public System.DateTime mDailyAllowanceSendTime;
        public bool mEnableBadges = false;    // Whether to set notification badges on the app icon.
        public bool mEnableBadgeNumer = false; // Whether the notification badges contain num. `mEnableBadges` must be enabled.
        public override void Init()
        {
            if (Application.isMobilePlatform)
            {
                utManager = UTNotifications.Manager.Instance;
                utManager.Initialize(true, 0, false);
                // Runs before the template table is filled. Only the backend and PlayerPrefs are
                // touched at this point.
                SetPlayerPrefs();
                homeNotifications = new Dictionary<int, HomeNofication>();
                homeNotifications.Add(1, new HomeNofication(1, EngineConstants.SECONDS_DAY, "Daily Reward Delivered", "Your reward is ready!\nClaim your free diamonds and keys now.", null, "designhome", 1));
                homeNotifications.Add(2, new HomeNofication(2, 5, "Voting Complete", "Design Challenge results are in!  Voters have spoken for (design challenge’s name).\nGet your results now.", null, "designhome", 1));
                homeNotifications.Add(3, new HomeNofication(3, 10, "A Challenge You Started Is Ending Soon", "(Design Challenge Title) is about to end.\nLog back in to complete your room before it goes into voting!", null, "designhome", 1));
                homeNotifications.Add(5, new HomeNofication(5, EngineConstants.SECONDS_DAY * 3, "We Miss Your Designs", "It’s been awhile since you have entered a Design Challenge. \nLog in to check out new challenges and items!", null, "designhome", 1));
                homeNotifications.Add(6, new HomeNofication(6, EngineConstants.SECONDS_DAY * 14, "We Miss Your Designs", "We miss you! \nLog in to see our latest Design Challenges, plus new furniture and decor items.", null, "designhome", 1));
                homeNotifications.Add(7, new HomeNofication(7, EngineConstants.SECONDS_DAY * 28, "We Miss Your Designs", "We’d love to see more of your Designs! \nLog in to see updates we’ve made to the game since you’ve been away.", null, "designhome", 1));
                homeNotifications.Add(8, new HomeNofication(8, 5, "Series Begins", "Our {0} has begun!\nEnter 4 of 5 Challenges to win a special set of {1} prizes!", null, "designhome", 1));
            }
            else
            {
                utManager = null;
            }
            // The listener is added on every platform, so config loading and mail hooks run even
            // without a backend.
            EventManager.AddListener(GameEvent.OnGameLoaded, HandleOnGameLoaded);
        }

        private void SetPlayerPrefs()
        {
            // On first run notifications default to on, and that choice is then applied to the
            // backend.
            if (!PlayerPrefs.HasKey("Notification"))
            {
                PlayerPrefs.SetInt("Notification", 1);
            }

            SetNotificationEnabled(PlayerPrefs.GetInt("Notification") == 1);
        }

        void HandleOnGameLoaded(object o)
        {
            // Schedule daily allowance notification.
            SetDailyAllowanceTime();
            // These reads replace the field defaults from config once the game data exists.
            // mEnableBadgeNumer is not read here and keeps its field value.
            mDailyAllowanceHour = Util.GetInt(Engine.GameData.config, "NOTIFICATION_DAILYALLOWANCE_HOUR", mDailyAllowanceHour);
            mDailyAllowanceSpread = Util.GetInt(Engine.GameData.config, "NOTIFICATION_DAILYALLOWANCE_SPREAD", mDailyAllowanceSpread);
            mVotingFinishedDelay = Util.GetInt(Engine.GameData.config, "NOTIFICATION_VOTINGFINISHED_DELAY", mVotingFinishedDelay);
            mVotingFinishedSpread = Util.GetInt(Engine.GameData.config, "NOTIFICATION_VOTINGFINISHED_SPREAD", mVotingFinishedSpread);
            mEnableBadges = Util.GetBool(Engine.GameData.config, "NOTIFICATION_ENABLE_BADGES", mEnableBadges);

            // Both mail handlers check the backend themselves, so they are safe to attach before
            // the null check below.
            MailManager.OnMailClaimed += ScheduleDailyAllowanceNotification;
            MailManager.OnMailReceived += SyncBadgeNumberWithInbox;
            
            if (utManager == null)
            {
                return;
            }
            utManager.OnNotificationsReceived += NotificationReceived;
            ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_3);
            ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_14);
            ScheduleNotification(NotificationType.MISSING_YOUR_DESIGN_28);
            // Schedule series begin notification.
            ScheduleSeriesNotification();
            // Clear badge after game launched.
            ClearBadge(false);
        }
        
        public void SetNotificationEnabled(bool enabled)
        {
            if (utManager == null)
            {
                return;
            }
            Debug.Log("Set notification " + enabled);
            
            utManager.SetNotificationsEnabled(enabled);

            // Turning notifications off also drops everything already scheduled and forces the
            // badge to zero.
            if (enabled == false)
            {
                utManager.CancelAllNotifications();
                ClearBadge();
            }

            // The choice is saved so that SetPlayerPrefs restores it on the next Init.
            PlayerPrefs.SetInt("Notification", enabled ? 1 : 0);
        }

        public bool NotificationEnabled()
        {
            if (utManager == null)
            {
                return false;
            }
            return utManager.NotificationsEnabled();
        }

        public void NotificationReceived(IList<ReceivedNotification> receivedNotifications)
        {
            Debug.Log(receivedNotifications.Count);
            Debug.Log(receivedNotifications[0].id + " : " + receivedNotifications[0].title + " : " + receivedNotifications[0].text);
        }

        public void ScheduleNotification(NotificationType notificationType)
        {
            // This also covers the missing-backend case, because CheckNotificationRegistered
            // returns false when utManager is null.
            if (CheckNotificationRegistered(notificationType))
            {
                HomeNofication homeNoti = homeNotifications[(int)notificationType];
                if (notificationType == NotificationType.ALLOWANCE)
                {
                    // The allowance template's delay is replaced by the seconds until the next
                    // allowance slot, computed when this call runs.
                    homeNoti.seconds = GetNextDailyAllowanceTime();
                }
                if (notificationType == NotificationType.SERIES_BEGIN)
                {
                    // The series is chosen by the current time modulo the list length. With 3
                    // series and CSTime.Now of 1000, index 1 is used.
                    SeriesData sd = Engine.GameData.seriesList[(int)(CSTime.Now % Engine.GameData.seriesList.Count)];
                    homeNoti.text = string.Format(homeNoti.text, sd.name, sd.desc);
                }
                // The badge value from the template is sent only when badges are enabled;
                // otherwise 0 is passed.
                utManager.ScheduleNotification(homeNoti.seconds, homeNoti.title, homeNoti.text, homeNoti.id, homeNoti.userData, homeNoti.notificationProfile, mEnableBadges ? homeNoti.badgeNum : 0);
                Debug.Log("Notification: " + homeNoti.title + " is scheduled in " + homeNoti.seconds + " secs..");
            }
        }
        
        public void ScheduleChallengeEndingNotification(ChallengeData data)
        {
            if (utManager == null)
            {
                return;
            }

            // Fires one hour before the challenge ends. If EndTime is 7200 seconds away, the
            // notification is scheduled in 3600; anything under an hour away is skipped.
            long scheduleTime = data.EndTime - CSTime.Now - EngineConstants.SECONDS_HOUR;
            if (scheduleTime > 0)
            {
                // The challenge id doubles as the notification id, so CancelNotification(int) with
                // that id cancels it.
                utManager.ScheduleNotification((int)scheduleTime, "A Challenge You Started Is Ending Soon", data.Title + " is about to end.\nLog back in to complete your room before it goes into voting!", data.Id, null, "designhome", mEnableBadges ? -1 : 0);
                Debug.Log("Challenge Notification: STARTED CHALLENGE IS ENDING is scheduled in " + scheduleTime + " secs..");
            }
        }

        public void ScheduleVotingFinishedNotification(ChallengeData data)
        {
            if (utManager == null)
            {
                return;
            }

            // Add delay of user id mod 3600 to smooth response.
            long scheduleTime = data.VoteEndTime - CSTime.Now + UserManager.UserId % mVotingFinishedSpread;
            if (scheduleTime > 0)
            {
                utManager.ScheduleNotification((int)scheduleTime, "Voting Complete", "Design Challenge results are in! Voters have spoken for " + data.Title + ".\nGet your results now.", data.Id, null, "designhome", mEnableBadges ? 1 : 0);
                Debug.Log("Challenge Notification: VOTING COMPLETE is scheduled in " + scheduleTime + " secs..");
            }
        }

        public void ScheduleNUFVotingFinishedNotification(ChallengeData data) 
        {
            if (utManager == null)
            {
                return;
            }

            // A fixed delay of eight hours and five minutes, in the engine's time constants,
            // independent of the challenge's own times.
            long scheduleTime = EngineConstants.SECONDS_HOUR * 8 + EngineConstants.SECONDS_MINUTE * 5 + EngineConstants.SECONDS_SECOND * 0;
            
            if (scheduleTime > 0)
            {
                // The notification id here is the constant 4 rather than the challenge id.
                utManager.ScheduleNotification((int)scheduleTime, "Voting Complete", "Design Challenge results are in! Voters have spoken for " + data.Title + ".\nGet your results now.", 4, null, "designhome", mEnableBadges ? 1 : 0);
                Debug.Log("Challenge Notification: NUF VOTING COMPLETE is scheduled in " + scheduleTime + " secs..");
            }
        }

        public void ScheduleDailyAllowanceNotification(MailData mail)
        {
            // The badge is synced on every claim, before the backend check and whatever the mail
            // type.
            SyncBadgeNumberWithInbox();

            if (utManager == null)
            {
                return;
            }
            
            if (mail != null && mail.MessageType == MailData.Type.daily_allowance)
            {
                ScheduleNotification(NotificationType.ALLOWANCE);
            }
        }

        public void ScheduleSeriesNotification()
        {
            if (utManager == null)
            {
                return;
            }

            foreach (SeriesData data in Engine.GameData.seriesList)
            {
                // Only series that have not begun yet are scheduled; each uses its own id and a
                // delay equal to the seconds until it begins.
                if (data.beginTime > CSTime.Now)
                {
                    utManager.ScheduleNotification((int)(data.beginTime - CSTime.Now), "Series Begins", "Our " + data.name + " has begun!\nEnter 4 of 5 Challenges to win a special set of " + data.desc + " prizes!", data.id, null, "designhome", mEnableBadges ? 1 : 0);
                    Debug.LogWarning("Schedule series : " + data.name + ", in " + (data.beginTime - CSTime.Now));
                }
            }
        }

        public void SyncBadgeNumberWithInbox()
        {
            if (utManager == null)
            {
                return;
            }
            if (mEnableBadges)
            {
                // With badges on but numbers off, the badge is set to 0.
                utManager.SetBadge(mEnableBadgeNumer ? MailManager.Instance.UnreadCount : 0);
            }
        }
        
        public void CancelNotification(NotificationType notificationType)
        {
            if (utManager == null)
            {
                return;
            }
            if (CheckNotificationRegistered(notificationType))
            {
                HomeNofication homeNoti = homeNotifications[(int)notificationType];
                utManager.CancelNotification(homeNoti.id);
                Debug.Log("Notification: " + homeNoti.title + " is canceled!");
            }
        }

        public void CancelNotification(int id)
        {
            if (utManager == null)
            {
                return;
            }
            utManager.CancelNotification(id);
            Debug.Log("Notification: " + id + " is canceled!");
        }

        public void CancelAllNotifications()
        {
            if (utManager == null)
            {
                return;
            }
            utManager.CancelAllNotifications();
            ClearBadge();
        }

        public bool CheckNotificationRegistered(NotificationType notificationType)
        {
            if (utManager == null)
            {
                return false;
            }
            int id = (int)notificationType;
            if (homeNotifications.ContainsKey(id))
            {
                return true;
            }
            else
            {
                Debug.LogWarning("Notification: ID can't be found : " + id);
                return false;
            }
        }

        public void ClearBadge(bool force = true)
        {
            if (utManager != null)
            {
                Debug.LogError("back: clear badge!");
                // A forced clear, or badges being disabled, zeroes the badge; otherwise the unread
                // mail count is shown again.
                if (force || mEnableBadges == false)
                {
                    utManager.SetBadge(0);
                }
                else
                {
                    SyncBadgeNumberWithInbox();
                }
            }
        }

        public void SetDailyAllowanceTime()
        {
            // Expects "H", "H:M" or "H:M:S"; any missing parts count as 0.
            string str = Util.GetString(Engine.GameData.config, "DAILY_ALLOWANCE_TIME", string.Empty);
            mDailyAllowanceSendTime = new System.DateTime();
            bool cached = true;
            if (string.IsNullOrEmpty(str))
            {
                cached = false;
            }
            else
            {
                // Handle possible parse error
                try
                {
                    string[] split = str.Split(new char[] { ':' });
                    int hour = split.Length > 0 ? System.Convert.ToInt32(split[0]) : 0;
                    int minute = split.Length > 1 ? System.Convert.ToInt32(split[1]) : 0;
                    int second = split.Length > 2 ? System.Convert.ToInt32(split[2]) : 0;
                    // The local UTC offset hours plus 8 are added to the hour. For "05:30" with an
                    // offset of -5 hours, hour becomes 5 + 3 = 8, so the result is 8*3600 + 30*60
                    // = 30600 seconds.
                    int seconds = (hour + (System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours + 8)) * EngineConstants.SECONDS_HOUR +
                        minute * EngineConstants.SECONDS_MINUTE + second;
                    mDailyAllowanceSendTime = mDailyAllowanceSendTime.AddSeconds(seconds);  // add seconds from midnight : seconds
                }
                catch (System.Exception)
                {
                    cached = false;
                    Debug.LogWarning("Parse error for daily allowance time : " + str);
                }
            }
    
            if (!cached)
            {
                Debug.LogWarning("No daily allowance time on CMS or parse error, use default 5:00 am!");
                // Use default 5:0 am if not set in CMS.
                mDailyAllowanceSendTime = mDailyAllowanceSendTime.AddHours(5 + (System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours + 8));  // add seconds from midnight : 5:00 am now
            } 
        }

        public int GetNextDailyAllowanceTime()
        {
            System.DateTime timeNow = System.DateTime.Now;
            System.DateTime todaySchedule = new System.DateTime(timeNow.Year, timeNow.Month, timeNow.Day);
            // The candidate slot is today at mDailyAllowanceHour plus the per-user offset. With
            // hour 8, spread 3600 and UserId 12345, that is 08:25:45.
            todaySchedule = todaySchedule.AddSeconds(mDailyAllowanceHour * EngineConstants.SECONDS_HOUR + UserManager.UserId % mDailyAllowanceSpread);
            System.DateTime timeToday = new System.DateTime(timeNow.Year, timeNow.Month, timeNow.Day);
            // timeToday is today's allowance send time, using the stored Ticks as an offset from
            // midnight.
            timeToday = timeToday.AddTicks(mDailyAllowanceSendTime.Ticks);
            Debug.Log("passed : " + (timeToday > todaySchedule));
            // If the send time is later than the slot, the slot moves to tomorrow. A send time of
            // 10:00 moves 08:25:45 to tomorrow.
            todaySchedule = todaySchedule.AddDays(timeToday > todaySchedule ? 1 : 0);
            Debug.Log(timeNow.ToString() + " will get allowance at : " + timeToday.ToString() + "; todaySchedule : " + todaySchedule.ToString());
            
            // Before today's send time the slot stands. Once it has passed, one more day is added,
            // so at 11:00 in the example the wait runs to 08:25:45 two days later.
            if (timeToday > timeNow)
            {
                Debug.Log("Not Collected! Schedule : " + todaySchedule);
            }
            else
            {
                // today is collected
                todaySchedule = todaySchedule.AddDays(1);
                Debug.Log("Today Collected! Schedule : " + todaySchedule);
            }

            var timeDif = todaySchedule - timeNow;
            Debug.Log("Will wait for : " + (int)timeDif.TotalSeconds);
            // The result is the wait in whole seconds, truncated toward zero, which
            // ScheduleNotification uses as the allowance delay.
            return (int)timeDif.TotalSeconds;
        }
        
        public override void OnApplicationPause(bool pauseStatus)
        {
            // On resume the badge is re-synced rather than forced to zero.
            if (!pauseStatus) // Resume
            {
                ClearBadge(false);
            }
        }
        
        public override void Deinit()
        {
            // Matches Init: only on mobile is a backend created, so only then is it unhooked and
            // destroyed.
            if (Application.isMobilePlatform)
            {
                utManager.OnNotificationsReceived -= NotificationReceived;
                Object.Destroy(utManager);
            }
            EventManager.RemoveListener(GameEvent.OnGameLoaded, HandleOnGameLoaded);
            MailManager.OnMailClaimed -= ScheduleDailyAllowanceNotification;
            MailManager.OnMailReceived -= SyncBadgeNumberWithInbox;
            base.Deinit();
        }
    }// NotificationManager
} // namespace com.dalvalin.space
