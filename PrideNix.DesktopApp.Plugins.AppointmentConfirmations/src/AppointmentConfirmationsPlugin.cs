using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations
{
    [ExportPlugin(typeof(IPlugin), "AppointmentConfirmationsPlugin")]
    public class AppointmentConfirmationsPlugin : PluginBase
    {
        public AppointmentConfirmationsPlugin()
        {
            // Registers under the key "ConfimationNotification".
            // GetConfirmationNotificationSettings reads the same key back, so both strings must
            // change together.
            Settings.AddNotificationSettings("ConfimationNotification", "Confirmation Notification", NotificationPosition.BottomRight);
        }

        public NotificationSettings GetConfirmationNotificationSettings()
        {
            return Settings.GetNotificationSettings("ConfimationNotification");
        }
    }
}
