/*
 * Registers the patient preferences plugin with the host through the export attribute and adds a
 * notification setting entry under the key "PatientPreferencesNotification" when constructed.
 * Other code can then read that entry back by the same key.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.PatientPreferences.Models;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System.Windows;

namespace PrideNix.DesktopApp.Plugins.PatientPreferences
{
    [ExportPlugin( typeof( IPlugin ), "PatientPreferencesPlugin" )]
    public class PatientPreferencesPlugin : PluginBase
    {
        public PatientPreferencesPlugin()
        {
            // This key must match the one read in PatientPreferencesNotificationSettings, or that
            // lookup would no longer find the entry added here.
            this.Settings.AddNotificationSettings("PatientPreferencesNotification", "Patient Preference");

            // Subscribes to the application-wide event for the lifetime of the plugin; the
            // handler is filtered to "ApplicationTick" and currently does nothing.
            ApplicationController.Instance.ApplicationEvent += ( Instance_ApplicationTickEvent );
        }

        [ApplicationEventFilter( "ApplicationTick" )]
        void Instance_ApplicationTickEvent( object sender, ApplicationEventArgs args )
        {

        }



        public PrideNix.DesktopApp.Core.Plugins.Notifications.NotificationSettings PatientPreferencesNotificationSettings()
        {
            // Looks up the entry added in the constructor, using the same key string.
            return this.Settings.GetNotificationSettings("PatientPreferencesNotification");
        }

    }
}
