using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrideNix.DesktopApp.Core.Views.Notifications
{
    /// <summary>
    /// The centered window that shows a notification set to the Center position; it stays until
    /// the user closes it or clicks the message.
    /// </summary>
    public class NotificationDialog : Window
    {
        public NotificationDialog()
        {
            Title = Controllers.ApplicationController.Instance.Title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            Topmost = true;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += NotificationDialog_Loaded;
        }

        /// <summary>
        /// Fades the window in when it opens.
        /// </summary>
        public bool Animate { get; set; }

        public void UpdateDesktopAppNotification(DesktopAppNotificationForDialog notification)
        {
            var view = notification.BuildView(Colors.Black, Colors.White);
            view.MouseUp += (sender, e) => Close();
            Content = view;
        }

        private void NotificationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (Animate)
            {
                BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(600)));
            }
        }
    }
}
