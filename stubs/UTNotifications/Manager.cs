// Stand-in for the UTNotifications plug-in: there is no system notification tray, so the manager
// keeps the scheduled notifications in a list that can be read back (ScheduledNotifications),
// with the badge number and the enabled flag. No notification is delivered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public int id;
        public string title, text, notificationProfile;
        public IDictionary<string, string> userData;
        public int badgeNumber;
        /// <summary>When it is due, in UTC.</summary>
        public DateTime due;
    }

    public class Manager : MonoBehaviour
    {
        static Manager instance;

        public readonly List<ReceivedNotification> ScheduledNotifications = new List<ReceivedNotification>();
        public int Badge { get; private set; }
        bool enabledFlag = true;

        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        public static Manager Instance
        {
            get { return instance != null ? instance : instance = new GameObject("UTNotificationsManager").AddComponent<Manager>(); }
        }

        void OnDestroy() { if (instance == this) instance = null; }

        public void Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
        {
            Debug.Log("UTNotifications initialized");
        }

        public void SetNotificationsEnabled(bool enabled) { enabledFlag = enabled; }

        public bool NotificationsEnabled() { return enabledFlag; }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            if (!enabledFlag) return;
            CancelNotification(id);
            ScheduledNotifications.Add(new ReceivedNotification { id = id, title = title, text = text, userData = userData, notificationProfile = notificationProfile, badgeNumber = badgeNumber, due = DateTime.UtcNow.AddSeconds(triggerInSeconds) });
        }

        public void CancelNotification(int id) { ScheduledNotifications.RemoveAll(n => n.id == id); }

        public void CancelAllNotifications() { ScheduledNotifications.Clear(); }

        public void SetBadge(int badgeNumber) { Badge = badgeNumber; }
    }
}
