/*
 * Singleton controller that wires the reviews plugin into the desktop shell and turns review
 * notifications into clickable toasts. The private constructor subscribes to the application
 * notification event, so that subscription is made once, when Instance is first read. Init is a
 * separate step: it adds a menu tab item and a matching tile, and listens to core plugin property
 * changes. When a notification arrives, its payload is read as review data and shown as a toast.
 * Clicking the toast fetches the full review by id and opens it in a modal detail window.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews.Controllers
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using PrideNix.DesktopApp.Core.Controllers;
    using PrideNix.DesktopApp.Core.Plugins;
    using PrideNix.DesktopApp.Core.Utils;
    using PrideNix.DesktopApp.Core.Views.Converters;
    using PrideNix.DesktopApp.Core.Views.Tiles;
    using PrideNix.DesktopApp.Plugins.Reviews.Api;
    using PrideNix.DesktopApp.Plugins.Reviews.Models;
    using PrideNix.DesktopApp.Views;

    public class ReviewsController : ControllerBase
    {
        #region  Singleton stuff
        /// <summary>
        /// Lock object used only by Instance to guard creation of the single instance.
        /// </summary>
        static readonly object InstanceLocker = new object();
        static ReviewsController _reviewsController = null;
        #endregion

        /// <summary>
        /// The tile and the menu item share the tab name "ClientReviewsTab", so both lead to the
        /// same main window tab.
        /// </summary>
        public Tile PluginMainTile { get; set; }

        private ReviewsController()
        {
            // Because this subscription is in the constructor rather than Init, notifications are
            // handled as soon as the instance exists, even before Init runs.
            ApplicationController.Instance.NotificationEvent += this.NotificationEvent_MessageReceived;
        }

        public override void Init()
        {
            base.Init();


            // Both controllers are fetched from the application controller, so Init depends on
            // them already being registered there.
            MainMenuController mainMenuController = ApplicationController
                .Instance.GetController<MainMenuController>();

            ApplicationTilesController applicationTilesController = ApplicationController.Instance.
                GetController<ApplicationTilesController>();

            // Creating the tab menu item 
            mainMenuController.AddMenuItem(
                new Core.Views.Menus.ApplicationTabSelectMenuItem()
                {
                    Label = "Client Reviews",
                    TabName = "ClientReviewsTab",
                    Icon = MahApps.Metro.IconPacks.PackIconMaterialKind.AlphaRBox,
                    IconColor = System.Windows.Media.Color.FromRgb(0, 0x5d, 0xff)
                });

            // Creating the Application tile associated with the tab
            this.PluginMainTile = new Tile()
            {
                Background = System.Windows.Media.Colors.Olive,
                HorizontalTitleAlignment = HorizontalAlignment.Center,
                VerticalTitleAlignment = VerticalAlignment.Top,
                Size = TileSize.Small,
                Icon = MahApps.Metro.IconPacks.PackIconMaterialKind.AlphaRBox,
                Title = "Client Reviews",
                MainWindowTab = "ClientReviewsTab",
                PreferedPosition = 6
            };

            applicationTilesController.Items.Add(this.PluginMainTile);

            // Listening for changes in the core plugin settings.
            CorePlugin corePlugin = ApplicationController.Instance.GetPlugin<CorePlugin>();
            corePlugin.PropertyChanged += this.Core_PropertyChanged;
        }

        private void Core_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public static ReviewsController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating an
                // instance.
                if (_reviewsController == null)
                {
                    lock (InstanceLocker)
                    {
                        if (_reviewsController == null)
                        {
                            _reviewsController = new ReviewsController();
                        }
                    }
                }
                return _reviewsController;
            }
        }

        /// <summary>
        /// Tags this handler with the review notification type, the string "NewReview".
        /// </summary>
        [NotificationEventFilter(ReviewNotificationType.Review)]
        private void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args)
        {
            var notification = args.Notification;

            // The notification should be not null and not already processed.
            if (notification == null || notification.Hidden)
                return;

            // The toast background follows the system window glass colour, and the foreground is
            // chosen to contrast with it.
            Color toastBackground = SystemParameters.WindowGlassColor;
            Color toastForeground = ColorUtils.FindBestContrast(toastBackground);
        
            // The payload is read once here and captured by both the toast message and the click
            // handler below.
            IReviewRtData review = notification.GetDataAs<IReviewRtData>();

            // Showing the toast and attaching its click handler both happen inside the delegate
            // passed to CheckAndInvoke.
            ApplicationController.Instance.CheckAndInvoke(async () =>
            {
                // Position and other display options come from the "ReviewNotification" settings
                // registered by ReviewsPlugin.
                var desktopAppNotification = await ApplicationController.Instance.ShowNotification(
                    notification.NotificationId,
                    GetMessageForToastNotification(review),
                    ToastNotificationType.Custom,
                    toastForeground,
                    toastBackground,
                    MahApps.Metro.IconPacks.PackIconMaterialKind.Message,
                    ApplicationController.Instance.GetPlugin<ReviewsPlugin>().GetReviewNotificationSettings());
                // If ShowNotification returns null, no click handler is attached and the toast
                // cannot open the review.
                if (desktopAppNotification != null)
                {
                    desktopAppNotification.MouseUp += (s, evt) =>
                    {
                        this.ToastClickAction(review.ReviewId);
                    };
                }
            });
        }

        private static string GetMessageForToastNotification(IReviewRtData review)
        {
            // For example, LastName "Smith" and FirstName "John" give "New client review from
            // Smith, John".
            return $"New client review from {review.LastName}, {review.FirstName}";
        }

        private async void ToastClickAction(string reviewId)
        {
            // When the response is not Ok, nothing is shown and no window opens.
            var response = await ApplicationController.Instance.GetApi<ReviewsApi>().GetReview(reviewId);
            if (response.Ok)
            {
                // The id from the notification is copied onto the returned review, because the
                // detail window's flag actions send Review.Id.
                response.Data.Id = reviewId;
                var reviewDetailWindow = new ReviewsDetailWindow();
                reviewDetailWindow.SetReview(response.Data);
                reviewDetailWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // ShowDialog blocks until the window closes; the detail window relies on being
                // shown this way when it sets DialogResult.
                reviewDetailWindow.ShowDialog();
            }
        }
    }
}
