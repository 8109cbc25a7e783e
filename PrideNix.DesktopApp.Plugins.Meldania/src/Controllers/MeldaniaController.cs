/*
 * Shows a desktop toast whenever the host raises a Meldania eligible-appointment notification, and
 * opens the client's window when that toast is clicked. A single lazily created instance
 * subscribes to the host's notification event in its constructor, so the handler is attached once
 * for the lifetime of that instance. The handler drops null or hidden notifications, builds the
 * colours and text from the notification's data, and passes the plugin's notification settings to
 * the host's toast call.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Converters;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.Meldania.Models;
using MahApps.Metro.IconPacks;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace PrideNix.DesktopApp.Plugins.Meldania.Controllers
{
    public class MeldaniaController : ControllerBase
    {
        private static MeldaniaController _MeldaniaController;
        private static readonly object InstanceLocker = new object();

        public Tile PluginMainTile { get; set; }

        private MeldaniaController()
        {
            // Subscribing here rather than in Init ties the subscription to instance creation, so
            // the handler receives events as soon as Instance is first read.
            ApplicationController.Instance.NotificationEvent += NotificationEvent_MessageReceived;
        }

        public override void Init()
        {
            base.Init();
            ApplicationController.Instance.GetController<MainMenuController>();
            ApplicationController.Instance.GetController<ApplicationTilesController>();
        }

        public static MeldaniaController Instance
        {
            get
            {
                // The unlocked check lets every call after creation skip the lock; the second
                // check inside the lock stops two threads that both saw null from each building an
                // instance.
                if (_MeldaniaController == null)
                {
                    lock (InstanceLocker)
                    {
                        if (_MeldaniaController == null)
                        {
                            _MeldaniaController = new MeldaniaController();
                        }
                    }
                }

                return _MeldaniaController;
            }
        }

        [NotificationEventFilter(MeldaniaNotificationType.Notification)]
        private void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args)
        {            
            var notification = args.Notification;
            if (notification == null ||
                notification.Hidden)
            {
                return;
            }
            // The toast background follows the current Windows glass colour, and the foreground is
            // whichever colour ColorUtils picks as the best contrast against it.
            var toastBackground = global::System.Windows.SystemParameters.WindowGlassColor;
            var toastForeground = ColorUtils.FindBestContrast(toastBackground);
            var meldaniaData = notification.GetDataAs<IMeldaniaData>();

            ApplicationController.Instance.CheckAndInvoke(async () =>
            {
                IDesktopAppNotification toast = await ApplicationController.Instance.ShowNotification(
                    notification.NotificationId,
                    GetMessageForToastNotification(meldaniaData),
                    ToastNotificationType.Custom,
                    toastForeground, toastBackground,
                    PackIconMaterialKind.Translate,
                    ApplicationController.Instance.GetPlugin<MeldaniaPlugin>().GetMeldaniaNotificationSettings());

                // ShowNotification can return null, in which case no click handler is attached;
                // otherwise the lambda captures this notification's data so a click opens that
                // client's window.
                if (toast != null)
                    toast.MouseUp += (s, evt) => ToastClickAction(meldaniaData);
            });
        }       

        private static string GetMessageForToastNotification(IMeldaniaData meldaniaData)
        {
            // Example: PetName "Rex", FirstName "Ann", LastName "Lee" gives "Rex (Ann Lee) is
            // eligible for a Meldania Exam Day Offer".
            return $"{meldaniaData.PetName} ({meldaniaData.FirstName} {meldaniaData.LastName}) is eligible for a Meldania Exam Day Offer";
        }

        private async void ToastClickAction(IMeldaniaData data)
        {
            await ApplicationController.Instance.ShowClientWindow(data.PersonId);
        }
    }
}
