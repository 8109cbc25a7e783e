/*
 * Defines the plugin object the host picks up through the ExportPlugin attribute, registers a
 * top-right notification setting for Meldania toasts, and hands those settings to
 * MeldaniaController when a toast is shown.
 */
using System.ComponentModel.Composition;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;

namespace PrideNix.DesktopApp.Plugins.Meldania
{
    [ExportPlugin(typeof(IPlugin), nameof(MeldaniaPlugin))]
    public class MeldaniaPlugin : PluginBase
    {
        public MeldaniaPlugin()
        {
            // The key passed here must match the one GetMeldaniaNotificationSettings reads, or the
            // toast falls back to whatever the host returns for an unknown key.
            Settings.AddNotificationSettings("MeldaniaNotification", "Meldania Notification", NotificationPosition.TopRight);
            ApplicationController.Instance.ApplicationEvent += Instance_ApplicationTickEvent;
        }

        /// <summary>
        /// Reads back the entry registered in the constructor; MeldaniaController calls this for
        /// every toast it shows rather than caching the result.
        /// </summary>
        public NotificationSettings GetMeldaniaNotificationSettings()
        {
            return Settings.GetNotificationSettings("MeldaniaNotification");
        }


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
