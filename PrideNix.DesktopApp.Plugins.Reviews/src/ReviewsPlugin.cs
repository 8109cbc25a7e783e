/*
 * Plugin entry point exported to the host. Its constructor registers a "ReviewNotification"
 * settings entry, placed at the top right by default, and subscribes to application events.
 * GetReviewNotificationSettings reads that same entry back so the controller can style its toasts.
 * The tick, login and logout hooks have empty bodies.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews
{
    using PrideNix.DesktopApp.Core;
    using PrideNix.DesktopApp.Core.Controllers;
    using PrideNix.DesktopApp.Core.Extensibility;
    using PrideNix.DesktopApp.Core.Plugins;
    using PrideNix.DesktopApp.Core.Plugins.Notifications;
    using PrideNix.DesktopApp.Core.Views;
    using PrideNix.DesktopApp.Plugins.Reviews.Controllers;

    [ExportPlugin(typeof(IPlugin), "ReviewsPlugin")]
    public class ReviewsPlugin : PluginBase
    {
        public ReviewsPlugin()
        {
            // The key "ReviewNotification" must match the key read in
            // GetReviewNotificationSettings, or the toast settings lookup will not find this
            // entry.
            this.Settings.AddNotificationSettings("ReviewNotification", "Review Notification", NotificationPosition.TopRight);

            ApplicationController.Instance.ApplicationEvent += this.Instance_ApplicationTickEvent;
        }

        public NotificationSettings GetReviewNotificationSettings() => this.Settings.GetNotificationSettings("ReviewNotification");

        /// <summary>
        /// Tags the handler for "ApplicationTick" application events.
        /// </summary>
        [ApplicationEventFilter("ApplicationTick")]
        private void Instance_ApplicationTickEvent(object sender, ApplicationEventArgs args)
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
