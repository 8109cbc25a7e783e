/*
 * A lazily created singleton that hooks the refills plugin into the host application. The private
 * constructor subscribes once to the application's notification and application events, and Init
 * adds a Refills menu entry and a small tile that both select the ClientRefillsTab tab. Refill
 * notifications become toast messages. Clicking a toast, or an OpenRxRefill application event that
 * carries a refill id, fetches that refill by id and opens it in a detail window. The controller
 * can only be reached through Instance.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views.Converters;
using PrideNix.DesktopApp.Core.Views.Menus;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.Refills.Api;
using PrideNix.DesktopApp.Plugins.Refills.Models;
using PrideNix.DesktopApp.Views;

namespace PrideNix.DesktopApp.Plugins.Refills.Controllers
{
    public class RefillsController : ControllerBase
    {
        /// <summary>
        /// Guards first construction in Instance, so that threads racing on first use build only
        /// one controller.
        /// </summary>
        private static object InstanceLocker = new object();

        private static RefillsController _refillsController;

        public Tile PluginMainTile { get; set; }

        private RefillsController()
        {
            ApplicationController.Instance.NotificationEvent += Instance_NotificationEvent;
            ApplicationController.Instance.ApplicationEvent += Instance_ApplicationEvent;
        }

        public override void Init()
        {
            base.Init();

            var menuController = ApplicationController.Instance.GetController<MainMenuController>();

            var tilesController = ApplicationController.Instance.GetController<ApplicationTilesController>();

            var menuItem = new ApplicationTabSelectMenuItem { Label = "Refills", TabName = "ClientRefillsTab", Icon = PackIconMaterialKind.MedicalBag, IconColor = Color.FromRgb(0x00, 0x5d, 0xff) };
            menuController.AddMenuItem(menuItem);

            PluginMainTile = new Tile { Background = Colors.Olive, HorizontalTitleAlignment = HorizontalAlignment.Center, VerticalTitleAlignment = VerticalAlignment.Top, Size = TileSize.Small, Icon = PackIconMaterialKind.MedicalBag, Title = "Refills", MainWindowTab = "ClientRefillsTab", PreferedPosition = 6 };
            tilesController.Items.Add(PluginMainTile);

            var plugin = ApplicationController.Instance.GetPlugin<CorePlugin>();

            plugin.PropertyChanged += Core_PropertyChanged;
        }

        void Core_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        public static RefillsController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the controller
                // exists, and the inner test stops a thread that waited on the lock from building
                // a second controller.
                if (_refillsController == null)
                {
                    lock (InstanceLocker)
                    {
                        if (_refillsController == null)
                        {
                            _refillsController = new RefillsController();
                        }
                    }
                }

                return _refillsController;
            }
        }

        /// <summary>
        /// The handler itself does not compare the notification type; it only skips null or hidden
        /// notifications.
        /// </summary>
        [NotificationEventFilter(Refill.NotificationType)]
        void Instance_NotificationEvent(object sender, NotificationEventArgs args)
        {

            var notification = args.Notification;

            if (notification == null || notification.Hidden) return;

            // The background follows the system window glass colour, and the foreground is the
            // colour with the best contrast against it, so the text stays readable under any
            // theme.
            var toastBackground = SystemParameters.WindowGlassColor;
            var toastForeground = ColorUtils.FindBestContrast(toastBackground);

            // The payload is read as IRefill once, and the same object supplies the toast text and
            // the id used by the click handler.
            var refill = notification.GetDataAs<IRefill>();

            ApplicationController.Instance.CheckAndInvoke(async () =>
            {
                var notif = await ApplicationController.Instance.ShowNotification(
                    notification.NotificationId,
                    GetMessageForToastNotification(refill),
                    ToastNotificationType.Custom,
                    toastForeground,
                    toastBackground,
                    PackIconMaterialKind.Pill,
                    ApplicationController.Instance.GetPlugin<RefillsPlugin>().GetRefillNotificationSettings()
                );

                // When ShowNotification returns null, no click handler is attached and the toast
                // does nothing on click.
                if (notif != null)
                {
                    notif.MouseUp += (s, evt) => { ToastClickAction(refill.RefillId); };
                }
            });
        }

        private string GetMessageForToastNotification(IRefill refill)
        {
            return $"New client refill request from {refill.ClientName} pet: {refill.PetName}";
        }


        [ApplicationEventFilterAttribute("OpenRxRefill")]
        void Instance_ApplicationEvent(object sender, ApplicationEventArgs args)
        {
            // The as-cast leaves msg null when args or its Data is null, or when Data is not an
            // ExpandoObject, and then nothing happens.
            var msg = args?.Data as ExpandoObject;

            var plugin = ApplicationController.Instance.GetPlugin<RefillsPlugin>();

            if (msg != null)
            {
                // CastToInterface exposes the expando's members through IRefill, and only RefillId
                // is read from it.
                var refillId = msg.CastToInterface<IRefill>().RefillId;

                if (refillId != null)
                {
                    ToastClickAction(refillId);

                }
            }
        }

        /// <summary>
        /// async void, so callers fire and forget it. A response with Ok false opens nothing and
        /// shows no error.
        /// </summary>
        private async void ToastClickAction(string refillId)
        {
            var response = await ApplicationController.Instance.GetApi<RefillsApi>().GetRefill(refillId);

            if (response.Ok)
            {
                var refill = response.Data;
                var wnd = new RefillsDetailWindow();

                wnd.SetRefill(refill);

                // The window has no owner, so it is centred on the screen and shown modeless,
                // unlike the owned dialog opened from the list.
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                wnd.Show();
            }
        }
    }
}
