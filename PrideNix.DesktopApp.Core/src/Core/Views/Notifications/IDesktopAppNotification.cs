/*
 * Notifications expose the WPF MouseUp event, letting callers subscribe to mouse-button releases.
 */
using System.Windows.Input;

namespace PrideNix.DesktopApp.Core.Views.Notifications
{
    public interface IDesktopAppNotification
    {
        event MouseButtonEventHandler MouseUp;
    }
}
