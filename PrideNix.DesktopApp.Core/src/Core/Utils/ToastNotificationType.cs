/*
 * Kinds of toast notification, numbered 0 to 4 in declaration order.
 */
namespace PrideNix.DesktopApp.Core.Utils
{
    public enum ToastNotificationType
    {
        Information,
        Success,
        Warning,
        Error,
        Custom
    }
}
