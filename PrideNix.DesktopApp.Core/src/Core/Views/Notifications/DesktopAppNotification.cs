using MahApps.Metro.IconPacks;
using System;
using System.Windows;
using System.Windows.Media;
using ToastNotifications.Core;

namespace PrideNix.DesktopApp.Core.Views.Notifications
{
    /// <summary>
    /// A toast: the icon and markup message in the given colours. Clicking it raises MouseUp and
    /// closes it.
    /// </summary>
    public class DesktopAppNotification : DesktopAppNotificationForDialog, INotification
    {
        private FrameworkElement _displayPart;
        private Action<INotification> _closeAction;

        /// <summary>
        /// Id, message and icon go to the base view; only the colours are kept here.
        /// </summary>
        public DesktopAppNotification(int id, string message, Color foreground, Color background, PackIconMaterialKind icon) : base(id, message, icon)
        {
            Foreground = foreground;
            Background = background;
        }

        public Color Foreground { get; }
        public Color Background { get; }

        public FrameworkElement DisplayPart
        {
            get
            {
                // The view is built once on first access and reused, so the MouseUp handler is
                // attached only once.
                if (_displayPart == null)
                {
                    _displayPart = BuildView(Foreground, Background);
                    // The close action is read at click time, so Bind may come after the view is
                    // built. Until Bind is called, a click does nothing.
                    _displayPart.MouseUp += (sender, e) => _closeAction?.Invoke(this);
                }
                return _displayPart;
            }
        }

        public void Bind(Action<INotification> closeAction)
        {
            _closeAction = closeAction;
        }
    }
}
