/*
 * Shows a toast for each patient-preference notification the application raises, and opens a
 * details window when the toast is clicked or when a caller passes in a notification directly. The
 * single instance, reached through Instance, subscribes its handler to the application's
 * notification event when it is constructed. The handler turns the notification's dynamic payload
 * into a PatientPreferenceChange, and both window paths hand that object to a new
 * PatientPreferencesWindow.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views.Converters;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Plugins.PatientPreferences.Models;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.IconPacks;

namespace PrideNix.DesktopApp.Plugins.PatientPreferences.Controllers
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class PatientPreferencesController : ControllerBase
    {
        /// <summary>
        /// Passed to the filter attribute on the notification handler below.
        /// </summary>
        public const string PatientPreferencesNotificationType = "PreferencesChangeNotification";

        /// <summary>
        /// Lazily created single instance, assigned only inside the lock in Instance.
        /// </summary>
        private static PatientPreferencesController _patientPreferencesController = null;
        private static readonly object InstanceLocker = new object();
        public PrideNix.DesktopApp.Core.Views.Tiles.Tile PluginMainTile { get; set; }

        /// <summary>
        /// Private, so Instance is the only way to create the controller; this keeps the handler
        /// subscribed to NotificationEvent once rather than once per object.
        /// </summary>
        private PatientPreferencesController()
        {
            ApplicationController.Instance.NotificationEvent += NotificationEvent_MessageReceived;
        }

        public override void Init()
        {
            base.Init();
            var menuController = ApplicationController.Instance.GetController<MainMenuController>();
            var tilesController = ApplicationController.Instance.GetController<ApplicationTilesController>();

            ApplicationController.Instance.GetPlugin<CorePlugin>().PropertyChanged += Core_PropertyChanged;
        }

        private void Core_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region Instance

        public static PatientPreferencesController Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each constructing an instance and
                // subscribing a second handler.
                if (_patientPreferencesController == null)
                {
                    lock (InstanceLocker)
                    {
                        if (_patientPreferencesController == null)
                        {
                            _patientPreferencesController = new PatientPreferencesController();
                        }
                    }
                }
                return _patientPreferencesController;
            }
        }

        #endregion

        [NotificationEventFilter(PatientPreferencesNotificationType)]
        void NotificationEvent_MessageReceived(Object sender, NotificationEventArgs args)
        {
            var notification = args.Notification;
            // Null or hidden notifications produce no toast.
            if (notification == null || notification.Hidden) return;

            // The background follows the system window glass colour, and ColorUtils picks a text
            // colour that contrasts with it.
            var toastBackground = SystemParameters.WindowGlassColor;
            var toastForeground = ColorUtils.FindBestContrast(toastBackground);
            var preferenceChange = new PatientPreferenceChange(notification.Data);
            // Debug.Assert runs only in debug builds. In release a missing name concatenates as an
            // empty string, giving for example ", Jane changed his preferences".
            Debug.Assert(!string.IsNullOrEmpty(preferenceChange.FirstName), "FirstName is empty");
            Debug.Assert(!string.IsNullOrEmpty(preferenceChange.LastName), "LastName is empty");

            // ShowNotification is awaited inside the delegate given to CheckAndInvoke, and the
            // click handler is attached only after it returns.
            ApplicationController.Instance.CheckAndInvoke((async () =>
            {
                var toast = await ApplicationController.Instance.ShowNotification(
                    notification.NotificationId,
                    GetMessageForToastNotification(preferenceChange),
                    ToastNotificationType.Custom, toastForeground, toastBackground,
                    PackIconMaterialKind.CardTextOutline,
                    ApplicationController.Instance.GetPlugin<PatientPreferencesPlugin>().PatientPreferencesNotificationSettings());
                // ShowNotification can return null, and then no click handler is attached.
                if (toast != null)
                {
                    // The lambda captures this notification's preferenceChange, so each toast
                    // opens the change it announced.
                    toast.MouseUp += (s, evt) =>
                    {
                        ToastClickAction(preferenceChange);
                    };
                }
            }));
        }

        private static string GetMessageForToastNotification(IPatientPreferenceChange preferenceChange)
        {
            // Example: LastName "Doe" and FirstName "Jane" give "Doe, Jane changed his
            // preferences".
            return preferenceChange.LastName + ", " + preferenceChange.FirstName + " changed his preferences";
        }

        public void ShowPreferenceNotificationDetails(Notification notification)
        {
            // No notification, or a notification without a payload, opens no window.
            if (notification?.Data == null)
            {
                return;
            }

            var patientPreferenceChange = new PatientPreferenceChange(notification.Data);
            var window = new PatientPreferencesWindow();
            window.SetPatientPreference(patientPreferenceChange);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        private void ToastClickAction(IPatientPreferenceChange preferenceChange)
        {
            var window = new PatientPreferencesWindow();
            window.SetPatientPreference(preferenceChange);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }
    }
}
