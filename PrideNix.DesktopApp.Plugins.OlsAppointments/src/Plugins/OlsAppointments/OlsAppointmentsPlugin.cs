/*
 * Runs a background check for online scheduling requests that nobody has acted on, and raises a
 * warning toast for them. The constructor registers the plugin's notification settings and
 * subscribes to application events. Each tick event starts a check, which does nothing unless the
 * WarnUnconfirmed setting is on and more than ten minutes have passed since the last check. A
 * check fetches one page of requests, and the first one with a blank reply action produces a
 * single toast. Clicking that toast switches the main window to the appointments tab. The settings
 * class keeps WarnUnconfirmed in the shared plugin settings store under this plugin's type.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using System;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;

namespace PrideNix.DesktopApp.Plugins.OlsAppointments
{
    [ExportPlugin(typeof(IPlugin), "OlsAppointmentsPlugin")]
    public class OlsAppointmentsPlugin : PluginBase
    {
        /// <summary>
        /// Starts at construction time, so the first check runs only after more than ten minutes
        /// have passed since the plugin was created, not at startup.
        /// </summary>
        private DateTime lastCheck = DateTime.Now;
        
        public OlsAppointmentsPlugin() : base(new OlsAppointmentsPluginSettings())
        {
            // Registers the key that GetOlsAppointmentNotificationSettings reads back later, so
            // the two strings must stay equal.
            Settings.AddNotificationSettings("OlsAppointmentNotification", "New Online Scheduling Request", NotificationPosition.BottomRight);

            ApplicationController.Instance.ApplicationEvent += Instance_ApplicationTickEvent;
        }

        [ApplicationEventFilter("ApplicationTick")]
        private void Instance_ApplicationTickEvent(object sender, ApplicationEventArgs args)
        {
            // The returned task is not awaited, so the tick handler returns at once and the check
            // finishes on its own.
            CheckUnconfirmedNotifications();
        }

        private async Task CheckUnconfirmedNotifications()
        {
            if (!(Settings as OlsAppointmentsPluginSettings).WarnUnconfirmed)
                return;

            if (DateTime.Now.Subtract(this.lastCheck).TotalMinutes > 10)
            {
                // The timestamp moves before the request is sent. A slow or failed call therefore
                // still waits another ten minutes, and ticks that arrive during the call do not
                // start a second one.
                this.lastCheck = DateTime.Now;

                // Check to see if we have appointments waiting
                var api = ApplicationController.Instance.GetApi<AmIntegratedAppointmentRequestsApi>();
                // Looks only at the first page of ten requests.
                var result = await api.GetAppointmentRequests(pageNumber: 1,
                    filter: AmIntegratedAppointmentRequestsApi.EventFilter.NotActedUpon, top: 10);

                // Toast colours follow the system glass colour, with black or white text picked
                // for contrast against it.
                var toastBackground = SystemParameters.WindowGlassColor;
                var toastForeground = ColorUtils.FindBestContrast(toastBackground);

                if (result.Ok)
                {
                    foreach (var appt in result.Data)
                    {
                        // A blank reply action marks a request as unconfirmed, and one such
                        // request is enough to raise the warning.
                        if (string.IsNullOrWhiteSpace(appt.ReplyAction))
                        {
                            ApplicationController.Instance.CheckAndInvoke(async () =>
                            {
                                var popup = await ApplicationController.Instance.ShowNotification(
                                    notificationId: 0,
                                    message: "<b>Unconfirmed Appointments</b>: You have unconfirmed online appointments",
                                    type: ToastNotificationType.Warning,
                                    foreground: toastForeground,
                                    background: toastBackground,
                                    icon: PackIconMaterialKind.AlphaAboxRed,
                                    settings: GetOlsAppointmentNotificationSettings());

                                if(popup != null)
                                {
                                    popup.MouseUp += (object s, MouseButtonEventArgs e) =>
                                    {
                                        ApplicationController.Instance
                                            .FireChangeScreenEvent(this, "MainWindow.OlsAppointmentsTab");
                                    };
                                }
                            });
                            // Stops at the first unconfirmed request, so one check shows at most
                            // one toast however many requests are waiting.
                            return;
                        }
                    }
                }
            }
        }

        public NotificationSettings GetOlsAppointmentNotificationSettings()
        {
            return Settings.GetNotificationSettings("OlsAppointmentNotification");
        }
    }

    public class OlsAppointmentsPluginSettings : PluginSettings
    {
        public OlsAppointmentsPluginSettings() : base(typeof(OlsAppointmentsPlugin))
        {
        }

        public bool WarnUnconfirmed
        {
            get
            {
                // The default is registered on every read, so the setting reads true until false
                // is stored.
                PluginSettingsStore.Instance.AddDefaultSetting(this.PluginType, "WarnUnconfirmed", true);
                return PluginSettingsStore.Instance.GetPluginSetting<bool>(this.PluginType, "WarnUnconfirmed");
            }
            set
            {
                // The value is written and PropertyChanged is raised only when the stored value
                // differs, so setting the same value twice notifies once.
                if (PluginSettingsStore.Instance.GetPluginSetting<bool>(this.PluginType, "WarnUnconfirmed") != value)
                {
                    PluginSettingsStore.Instance.SetPluginSetting(this.PluginType, "WarnUnconfirmed", value);
                    OnPropertyChanged("WarnUnconfirmed");
                }
            }
        }
    }
}
