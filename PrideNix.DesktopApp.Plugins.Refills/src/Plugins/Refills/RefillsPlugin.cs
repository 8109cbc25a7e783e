/*
 * Registers the refills plugin with the host through an IPlugin export. On construction it
 * declares one notification setting, keyed "RefillNotification" and placed at the top right, and
 * subscribes a handler to the application controller's events.
 */
using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;



namespace PrideNix.DesktopApp.Plugins.Refills
{
    [ExportPlugin(typeof(IPlugin), "RefillsPlugin")]
    public class RefillsPlugin : PluginBase
    {
        public RefillsPlugin()
            : base()
        {
            // The key passed here is the one GetRefillNotificationSettings reads back, so the two
            // strings must change together.
            Settings.AddNotificationSettings("RefillNotification", "Refill Notification", NotificationPosition.TopRight);
            PrideNix.DesktopApp.Core.Controllers.ApplicationController.Instance.ApplicationEvent += Instance_ApplicationTickEvent;
        }

        public NotificationSettings GetRefillNotificationSettings()
        {
            return Settings.GetNotificationSettings("RefillNotification");
        }

        [ApplicationEventFilter("ApplicationTick")]
        void Instance_ApplicationTickEvent(object sender, ApplicationEventArgs args)
        {
        }

        public override void AppLogout()
        {
        }

        public override void AppLogin()
        {

        }
    }
}
