using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Views.Notifications
{
    /// <summary>
    /// A notification shown in a NotificationDialog: its icon and its markup message (one root
    /// element, see FormattedTextBehaviour). A click on the message reaches MouseUp.
    /// </summary>
    public class DesktopAppNotificationForDialog : IDesktopAppNotification
    {
        public DesktopAppNotificationForDialog(int id, string message, PackIconMaterialKind icon)
        {
            Id = id;
            Message = message;
            Icon = icon;
        }

        public int Id { get; set; }
        public string Message { get; }
        public PackIconMaterialKind Icon { get; }

        public event MouseButtonEventHandler MouseUp;

        /// <summary>
        /// The icon beside the message, in the given colours; clicking it raises MouseUp.
        /// </summary>
        public FrameworkElement BuildView(Color foreground, Color background)
        {
            var brush = new SolidColorBrush(foreground);
            var panel = new DockPanel() { Margin = new Thickness(10) };
            var icon = new PackIconMaterial() { Kind = Icon, Width = 32, Height = 32, Foreground = brush, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(icon, Dock.Left);
            panel.Children.Add(icon);
            panel.Children.Add(new TextBlock(FormattedTextBehaviour.Process(Message)) { Foreground = brush, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            var view = new Border() { Background = new SolidColorBrush(background), Child = panel, Cursor = Cursors.Hand };
            view.MouseUp += (sender, e) => MouseUp?.Invoke(this, e);
            return view;
        }
    }
}
