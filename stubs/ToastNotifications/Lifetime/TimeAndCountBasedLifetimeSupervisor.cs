// Stand-in for the ToastNotifications library (not served by any package registry here): how long a
// toast stays open, and how many toasts one Notifier keeps open at most (the oldest closes first).
using System;

namespace ToastNotifications.Lifetime
{
    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }

        public TimeSpan NotificationLifetime { get; }

        public MaximumNotificationCount MaximumNotificationCount { get; }
    }

    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count), "At least one notification must be allowed.");
            return new MaximumNotificationCount(count);
        }
    }
}
