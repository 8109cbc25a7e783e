/*
 * Connects online-scheduling appointment requests to the desktop shell. It registers a menu tab
 * and a home tile, keeps the tile text in step with the request counts held by the core plugin,
 * and turns NewOlsAppointment notifications into toasts. A lazily created singleton subscribes to
 * the application's notification event in its private constructor. Init then adds the menu item
 * and tile, creating the tile before subscribing to CorePlugin property changes, so the handler
 * always has a tile to update. Clicking a toast fetches the full request through
 * AmIntegratedAppointmentRequestsApi and opens a detail window for it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views.Menus;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Views.Converters;
using RestSharp;

namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Controllers {
  public class IntegratedOlsAppointmentsController : ControllerBase {
    /// <summary>
    /// Guards the double-checked creation in Instance.
    /// </summary>
    private static readonly object InstanceLocker = new object();
    private static IntegratedOlsAppointmentsController _olsAppointmentsController;

    public Tile PluginMainTile { get; set; }

    private IntegratedOlsAppointmentsController() {
      // The constructor runs only once through Instance, so the notification handler is attached
      // once.
      ApplicationController.Instance.NotificationEvent += NotificationEvent_MessageReceived;
    }

    public override void Init() {
      base.Init();

      var menu = ApplicationController.Instance.GetController<MainMenuController>();
      var tilesController = ApplicationController.Instance.GetController<ApplicationTilesController>();

      // The menu item and the tile both target "OlsAppointmentsTab", so the two names must change
      // together.
      menu.AddMenuItem(new ApplicationTabSelectMenuItem() {
        Label = "Online Scheduling",
        TabName = "OlsAppointmentsTab",
        Icon = PackIconMaterialKind.Web,
        IconColor = Color.FromRgb(0, 93, 255)
      });

      PluginMainTile = new Tile() {
        Background = Colors.OrangeRed,
        HorizontalTitleAlignment = HorizontalAlignment.Center,
        VerticalTitleAlignment = VerticalAlignment.Top,
        Size = TileSize.Small,
        Icon = PackIconMaterialKind.Web,
        Title = "Online Scheduling",
        MainWindowTab = "OlsAppointmentsTab",
        PreferedPosition = 5,
      };
      tilesController.Items.Add(PluginMainTile);

      ApplicationController.Instance.GetPlugin<CorePlugin>().PropertyChanged += Core_PropertyChanged;
    }

    /// <summary>
    /// Runs for every CorePlugin property change, not only the count properties, and rebuilds the
    /// text from both counts each time. For example, counts of 12 and 3 give "12 Recent" in large
    /// text above "3 Today".
    /// </summary>
    private void Core_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      CorePlugin coreplugin = (CorePlugin)sender;
      PluginMainTile.TextAlignment = TextAlignment.Center;
      PluginMainTile.TileText = $"<span size='30'>{coreplugin.NumberOfOlsRequests7d} Recent</span><br/><span size='16'>{coreplugin.NumberOfOlsRequests1d} Today</span>";
    }

    public static IntegratedOlsAppointmentsController Instance {
      get {
        // The outer check skips the lock once the instance exists. The inner check stops two
        // threads that both passed the outer check from each building an instance.
        if (_olsAppointmentsController == null) {
          lock (InstanceLocker) {
            // ReSharper disable once ConvertIfStatementToNullCoalescingAssignment
            if (_olsAppointmentsController == null) {
              _olsAppointmentsController = new IntegratedOlsAppointmentsController();
            }
          }
        }

        return _olsAppointmentsController;
      }
    }

    [NotificationEventFilter("NewOlsAppointment")]
    private async void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args) {
      var notification = args.Notification;

      // A null or hidden notification produces no toast.
      if (notification == null || notification.Hidden) {
        return;
      }

      // The toast takes the window glass color, and the text color is chosen for best contrast
      // against it.
      var toastBackground = SystemParameters.WindowGlassColor;
      var toastForeground = IdealTextColor.FindBestContrast(toastBackground);
      // The notification payload supplies both the toast text and, later, the request id used on
      // click.
      var appointment = notification.GetDataAs<INewOlsAppointment>();

      ApplicationController.Instance.CheckAndInvoke(async () => {
        IDesktopAppNotification desktopNotif = await ApplicationController.Instance.ShowNotification(
          notification.NotificationId,
          GetMessageForToastNotification(appointment),
          ToastNotificationType.Custom,
          toastForeground,
          toastBackground,
          PackIconMaterialKind.AppointmentStarred,
          ApplicationController.Instance.GetPlugin<IntegratedOlsAppointmentsPlugin>().GetOlsAppointmentNotificationSettings(),
          false);

        // ShowNotification can return null, and then no click handler is attached. The appointment
        // captured here supplies the id when the toast is clicked.
        if (desktopNotif != null) {
          desktopNotif.MouseUp += (s, evt) => {
            ToastClickAction(appointment.AppointmentRequestId);
          };
        }
      });
    }

    private static string GetMessageForToastNotification(IAppointmentBase appointment) {
      // Uses the 12-hour hh with a tt AM/PM marker, so 15:05 is shown as 03:05 PM.
      return $"New Ols Appointment for {appointment.Date.ToString("yyyy/MM/dd hh:mm tt")}";
    }

    private async void ToastClickAction(string appointmentRequestId) {
      var apptReq = await ApplicationController.Instance.GetApi<AmIntegratedAppointmentRequestsApi>().GetAppointmentRequestFromApptId(appointmentRequestId);
      // When the fetch is not Ok, nothing is shown and the click is silently ignored.
      if (apptReq.Ok) {
        // Stamps the clicked id onto the returned data so the detail window works with the same id
        // the notification carried.
        apptReq.Data.AppointmentRequestId = appointmentRequestId;

        var olsAppointmentDetailWindow = new PrideNix.DesktopApp.Views.IntegratedOlsAppointmentDetailWindow();
        olsAppointmentDetailWindow.SetAppointment(apptReq.Data, "", true);
        olsAppointmentDetailWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        olsAppointmentDetailWindow.Show();
      }
    }
  }
}
