/*
 * Notification actions with explicit values that do not follow declaration order, plus a separate
 * enum for notification state.
 */
using PrideNix.DesktopApp.Core.Logging;

namespace PrideNix.DesktopApp.Core.Models
{
    public enum NotificationAction
    {
        Shown = 30,
        ShownOnIddle = 20,
        Dismissed = 10,
        Clicked = 40,
        IgnoredOnClient = 0,
        All = 1
    }

    public enum NotificationState
    {
        None = 0,
        ActedUppon = 1,
        Shown =2,
        Ignored = 3
    }
}
