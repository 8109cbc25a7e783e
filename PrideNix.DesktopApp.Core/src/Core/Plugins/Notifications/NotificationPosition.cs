/*
 * Notification screen positions. None is -1, outside the range 0 to 4 used for the corners and
 * center.
 */
namespace PrideNix.DesktopApp.Core.Plugins.Notifications
{
    public enum NotificationPosition
    {
        BottomRight = 0,
        BottomLeft = 1,
        TopRight = 2,
        TopLeft = 3,
        Center = 4,
        None = -1
    }

    
}
