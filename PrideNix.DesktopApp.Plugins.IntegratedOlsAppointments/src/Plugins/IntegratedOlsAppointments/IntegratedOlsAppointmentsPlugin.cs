/*
 * Registers the plugin for export and adds one notification setting under a key that
 * GetOlsAppointmentNotificationSettings reads back, so both key strings must stay identical.
 */
namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments
{
    using PrideNix.DesktopApp.Core;
    using PrideNix.DesktopApp.Core.Extensibility;
    using PrideNix.DesktopApp.Core.Plugins;
    using PrideNix.DesktopApp.Core.Plugins.Notifications;

    [ExportPlugin(typeof(IPlugin), "IntegratedOlsAppointmentsPlugin")]
    public class IntegratedOlsAppointmentsPlugin : PluginBase
    {
        public IntegratedOlsAppointmentsPlugin()
        {
            // The setting is added in the constructor, so it exists before any caller of
            // GetOlsAppointmentNotificationSettings asks for it.
            this.Settings.AddNotificationSettings("OlsAppointmentNotification", "New Online Scheduling Request", Core.Plugins.Notifications.NotificationPosition.TopRight);
        }

        public NotificationSettings GetOlsAppointmentNotificationSettings()
        {
            return Settings.GetNotificationSettings("OlsAppointmentNotification");
        }
    }
}
