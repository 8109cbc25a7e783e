/*
 * Drives the appointment confirmations UI: a single controller instance listens for confirmation
 * notifications, shows a toast for each, and keeps a main-window tile and a menu entry that open
 * the confirmations tab. The private constructor subscribes to notification events, while Init
 * adds the menu item and the tile and hooks the core plugin's property changes. PluginMainTile is
 * only assigned in Init or through its setter, so both handlers expect Init to have run. Clicking
 * a toast fetches the full appointment by communication id and opens its details.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Api;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Models;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Converters;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.IconPacks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Views.Menus;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Core.Views.Tiles;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Controllers
{
    public class AppointmentConfirmationsCollection : ObservableCollection<Models.Appointment>
    {
        /// <summary>
        /// Adds each item straight to the inner Items list, which raises no per-item events, then
        /// raises a single Reset so bound views redraw once; an empty range still raises the Reset.
        /// </summary>
        public void AddRange(IEnumerable<Models.Appointment> range)
        {
            foreach (var appointment in range)
            {
                Items.Add(appointment);
            }

            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
    public class AppointmentConfirmationsController : ControllerBase
    {                

        #region Events

        /// <summary>
        /// The attribute names AppointmentConfirmation as the filter for this handler, and null or
        /// hidden notifications are skipped below.
        /// </summary>
        [NotificationEventFilter("AppointmentConfirmation")]
        void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args)
        {
            var notification = args.Notification;
            if (notification != null && !notification.Hidden)
            {
                Color toastBackground = SystemParameters.WindowGlassColor;
                Color toastForeground = IdealTextColor.FindBestContrast(toastBackground);


                // The payload is read as an IAppointmentConfirmation; its date and names feed the
                // message text, and its CommunicationId feeds the click action.
                var confirmation = notification.GetDataAs<IAppointmentConfirmation>();

                ApplicationController.Instance.CheckAndInvoke(async () =>
                {
                    PluginMainTile.TileText = GetMessageForToastNotification(confirmation);

                    var customizedToast = await ApplicationController.Instance.ShowNotification(notification.NotificationId,
                       GetMessageForToastNotification(confirmation), ToastNotificationType.Success, foreground: toastForeground, background: toastBackground,
                       icon: PackIconMaterialKind.Bell, settings: ApplicationController.Instance.GetPlugin<AppointmentConfirmationsPlugin>().GetConfirmationNotificationSettings());

                    
                    // ShowNotification can return null, in which case no click handler is attached
                    // and the toast only displays.
                    if (customizedToast != null)
                    {
                        customizedToast.MouseUp += (s, evt) =>
                        {
                            // The API method looks the confirmation up by its communication id
                            // in confirmations/{id}.
                            ToastClickAction(confirmation.CommunicationId);
                        };
                    }
                });
            }
        }

        /// <summary>
        /// Runs as async void from a mouse handler; when the lookup response is not Ok, the click
        /// shows nothing.
        /// </summary>
        private async void ToastClickAction(string communicationId)
        {
            var response = await ApplicationController.Instance.GetApi<AmAppointmentConfirmationsApi>().GetAppointmentFromCommunicationId(communicationId);
            if (response.Ok)
            {

                ApplicationController.Instance.ShowAppointmentDetails(response.Data, $"The following appointment has just been confirmed");
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Picks a wording by how far the appointment date is from today, with the time in 12-hour
        /// form. An appointment today at 14:30 gives "02:30 PM Last, First CONFIRMED!", and
        /// tomorrow adds a Tomorrow prefix. Dates up to eight days ahead give Next plus the
        /// upper-cased weekday, as in "Next FRIDAY 02:30 PM …", and later dates give the
        /// upper-cased month name and the day number.
        /// </summary>
        private static string GetMessageForToastNotification(IAppointmentBase appointment)
        {
            if (appointment.Date.Date == DateTime.Today)
            {
                return $"{appointment.Date:hh:mm tt} {appointment.LastName}, {appointment.FirstName} CONFIRMED!";
            }
            if (appointment.Date.Date == DateTime.Today.AddDays(1))
            {
                return $"Tomorrow {appointment.Date:hh:mm tt} {appointment.LastName}, {appointment.FirstName} CONFIRMED!";
            }
            if(appointment.Date.Date <= DateTime.Today.AddDays(8))
            {
                return $"Next " + appointment.Date.DayOfWeek.ToString().ToUpper() + " " + $"{appointment.Date:hh:mm tt} " + appointment.LastName + ", " + appointment.FirstName + " CONFIRMED!";
            }
            return appointment.Date.ToString("MMMM").ToUpper() + " " + $"{appointment.Date.Day}, {appointment.Date:hh:mm tt} " + appointment.LastName + ", " + appointment.FirstName + " CONFIRMED!";
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calls the base first, then registers a menu item and a big tile that both carry the tab
        /// name AppointmentConfirmationsTab, so both lead to the same tab.
        /// </summary>
        public override void Init()
        {
            base.Init();

            var mainMenuController = ApplicationController.Instance.GetController<MainMenuController>();
            var tilesController = ApplicationController.Instance.GetController<ApplicationTilesController>();

            #region Manage Tabs

            ApplicationTabSelectMenuItem mainMenuItem = new ApplicationTabSelectMenuItem()
            {
                Label = "Appointment Confirmations",
                TabName = "AppointmentConfirmationsTab",
                Icon = PackIconMaterialKind.BellRing,
                IconColor = Color.FromRgb(0, 93, 255),
            };

            mainMenuController.AddMenuItem(mainMenuItem);



            PluginMainTile = new Tile()
            {
                Background = Colors.Green,
                HorizontalTitleAlignment = HorizontalAlignment.Center,
                VerticalTitleAlignment = VerticalAlignment.Top,
                Size = TileSize.Big,
                Icon = PackIconMaterialKind.BellRing,
                Title = "Confirmations",
                MainWindowTab = "AppointmentConfirmationsTab",
                PreferedPosition = 3,
            };

            tilesController.Items.Add(PluginMainTile);
            ApplicationController.Instance.GetPlugin<CorePlugin>().PropertyChanged += Core_PropertyChanged;
            #endregion

        }
        #endregion

        #region Properties

        public Tile PluginMainTile { get; set; }

        public AppointmentConfirmationsCollection AppointmentConfirmations { get; }

        private static readonly object InstanceLocker = new object();
        private static AppointmentConfirmationsController _appointmentConfirmationsController;
        /// <summary>
        /// Lazily creates the single instance with double-checked locking: the outer null test
        /// skips the lock once the instance exists, and the inner test stops two threads that both
        /// passed the first test from building two controllers.
        /// </summary>
        public static AppointmentConfirmationsController Instance
        {
            get
            {
                if (_appointmentConfirmationsController == null)
                {
                    lock (InstanceLocker)
                    {
                        if (_appointmentConfirmationsController == null)
                        {
                            _appointmentConfirmationsController = new AppointmentConfirmationsController();
                        }
                    }
                }
                return _appointmentConfirmationsController;
            }
        }


        /// <summary>
        /// Reacts to any property change on the core plugin without checking which one, rebuilding
        /// the tile text as span markup from both totals: a large future count above a smaller "N
        /// Today" line.
        /// </summary>
        private void Core_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var plugin = (CorePlugin)sender;


            PluginMainTile.TextAlignment = TextAlignment.Center;
            PluginMainTile.TileText = $"<span size='30'>{plugin.TotalFutureConfirmations}</span><br/><span size='16'>{plugin.TotalConfirmationsToday} Today</span>";
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain a controller and the notification
        /// subscription is made just once.
        /// </summary>
        private AppointmentConfirmationsController()
        {
            AppointmentConfirmations = new AppointmentConfirmationsCollection();
            ApplicationController.Instance.NotificationEvent += NotificationEvent_MessageReceived;
        }

        #endregion
    }
}
