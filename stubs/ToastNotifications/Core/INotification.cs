// Stand-in for the ToastNotifications library (not served by any package registry here): what a
// Notifier needs from a notification.
//
//   public interface INotification
//   {
//       FrameworkElement DisplayPart { get; }
//       void Bind(Action<INotification> closeAction);
//   }
//
// The Notifier shows DisplayPart as the whole content of a small borderless window (the window is
// transparent and as wide as DisplayOptions.Width; its height follows DisplayPart), then calls Bind
// with the action that closes that toast. Both happen on the UI thread, once, when the toast opens;
// so build the view there (for example on first read of DisplayPart), not in a constructor that may
// run on another thread. Calling closeAction(this) closes the toast early, from any thread; it does
// nothing once the toast is closed. A notification that is never shown is never read nor bound.
using System;
using System.Windows;

namespace ToastNotifications.Core
{
    public interface INotification
    {
        /// <summary>The view shown in the toast window.</summary>
        FrameworkElement DisplayPart { get; }

        /// <summary>Receives the action that closes this notification's toast.</summary>
        void Bind(Action<INotification> closeAction);
    }
}
