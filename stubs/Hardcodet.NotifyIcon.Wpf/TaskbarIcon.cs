// Stand-in for the Hardcodet.NotifyIcon.Wpf library (not served by any package registry here): a
// TaskbarIcon hands on to a Windows Forms NotifyIcon showing the program's own icon (the entry
// executable's icon, else the default application icon) and its name as tooltip. The icon is in the
// notification area while Visibility is Visible; a left click raises TrayLeftMouseUp, a right click
// opens the ContextMenu at the mouse. The icon is removed on Dispose or when the dispatcher shuts down.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseUpEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayLeftMouseUp), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        private bool _disposed;

        public TaskbarIcon()
        {
            var entry = Assembly.GetEntryAssembly();
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = LoadIcon(entry),
                Text = Truncate(entry?.GetName().Name ?? string.Empty, 63),
                Visible = Visibility == Visibility.Visible,
            };
            _notifyIcon.MouseUp += OnNotifyIconMouseUp;
            Dispatcher.ShutdownStarted += (s, e) => Dispose();
        }

        public event RoutedEventHandler TrayLeftMouseUp
        {
            add => AddHandler(TrayLeftMouseUpEvent, value);
            remove => RemoveHandler(TrayLeftMouseUpEvent, value);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && !_disposed)
            {
                _notifyIcon.Visible = Visibility == Visibility.Visible;
            }
        }

        private void OnNotifyIconMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(TrayLeftMouseUpEvent, this));
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu closes on a click elsewhere only when its window is in the foreground.
                if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                {
                    SetForegroundWindow(source.Handle);
                }
            }
        }

        private static System.Drawing.Icon LoadIcon(Assembly entry)
        {
            try
            {
                if (entry != null && !string.IsNullOrEmpty(entry.Location))
                {
                    return System.Drawing.Icon.ExtractAssociatedIcon(entry.Location);
                }
            }
            catch (Exception)
            {
                // Fall back to the default icon below.
            }
            return System.Drawing.SystemIcons.Application;
        }

        private static string Truncate(string text, int length) => text.Length <= length ? text : text.Substring(0, length);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
