// Stand-in for the ToastNotifications library (not served by any package registry here): a Notifier
// shows each notification's DisplayPart in a small borderless topmost window that does not take the
// focus, stacked at the configured corner of the primary screen. It keeps at most the configured
// number of toasts (closing the oldest) and closes each one when its lifetime ends. No animations.
// The windows are made on Application.Current's dispatcher (or the calling thread when there is no
// application). Creating, clearing and disposing a Notifier that never showed anything touches no WPF
// type (the window code sits in methods that run only once something is shown). Notify after Dispose
// shows nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications
{
    public class Notifier : IDisposable
    {
        private const double Gap = 5;

        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();
        private readonly List<Toast> _toasts = new List<Toast>();
        private bool _disposed;

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction?.Invoke(_configuration);
        }

        /// <summary>Shows the notification that the function makes (the function runs on the UI thread).</summary>
        public void Notify<T>(Func<INotification> createNotificationFunc) where T : INotification
        {
            if (_disposed || createNotificationFunc == null) return;
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            RunOn(dispatcher, () => Show(createNotificationFunc()));
        }

        /// <summary>Closes every toast of this notifier.</summary>
        public void ClearMessages()
        {
            Toast[] toasts;
            lock (_toasts) toasts = _toasts.ToArray();
            foreach (var toast in toasts)
            {
                Close(toast);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            ClearMessages();
        }

        private void Show(INotification notification)
        {
            if (_disposed || notification == null) return;
            var application = Application.Current;
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.Manual,
                SizeToContent = SizeToContent.Height,
                Width = _configuration.DisplayOptions.Width,
                Content = notification.DisplayPart,
            };
            // WPF makes the first window of an application its MainWindow; a toast must not be it.
            if (application != null && application.MainWindow == window) application.MainWindow = null;
            var toast = new Toast { Window = window, Dispatcher = window.Dispatcher };
            window.SizeChanged += (s, e) => Arrange();
            window.Closed += (s, e) => OnClosed(toast);

            int tooMany;
            lock (_toasts)
            {
                _toasts.Add(toast);
                tooMany = _toasts.Count - (_configuration.LifetimeSupervisor?.MaximumNotificationCount?.Count ?? int.MaxValue);
            }
            var lifetime = _configuration.LifetimeSupervisor?.NotificationLifetime;
            if (lifetime.HasValue)
            {
                toast.Timer = new DispatcherTimer(lifetime.Value, DispatcherPriority.Normal, (s, e) => Close(toast), window.Dispatcher);
            }
            notification.Bind(n => Close(toast));

            Arrange();
            window.Show();
            for (var i = 0; i < tooMany; i++)
            {
                Toast oldest;
                lock (_toasts) oldest = _toasts[0];
                CloseWindow(oldest);
            }
        }

        /// <summary>Places the open toasts, the newest nearest the corner.</summary>
        private void Arrange()
        {
            Toast[] toasts;
            lock (_toasts) toasts = _toasts.ToArray();
            var provider = _configuration.PositionProvider;
            double stacked = 0;
            for (var i = toasts.Length - 1; i >= 0; i--)
            {
                var window = (Window)toasts[i].Window;
                var height = window.ActualHeight;
                var position = provider.GetPosition(window.Width, height, stacked);
                window.Left = position.X;
                window.Top = position.Y;
                stacked += height + Gap;
            }
        }

        private static void Close(Toast toast)
        {
            RunOn(toast.Dispatcher, () => CloseWindow(toast));
        }

        private static void CloseWindow(Toast toast)
        {
            if (!toast.Closed)
            {
                ((Window)toast.Window).Close();
            }
        }

        private void OnClosed(Toast toast)
        {
            toast.Closed = true;
            toast.Timer?.Stop();
            lock (_toasts) _toasts.Remove(toast);
            Arrange();
        }

        private static void RunOn(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>One open toast. The window is kept as object so that loading this type needs no WPF assembly.</summary>
        private sealed class Toast
        {
            public object Window;
            public Dispatcher Dispatcher;
            public DispatcherTimer Timer;
            public bool Closed;
        }
    }
}
