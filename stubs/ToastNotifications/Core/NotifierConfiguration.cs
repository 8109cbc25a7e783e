// Stand-in for the ToastNotifications library (not served by any package registry here): how a
// Notifier shows its toasts. Without a lifetime supervisor toasts stay until closed; without a
// position provider they stack at the top right corner, 10 px in. Creating these objects touches no
// WPF type.
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public PrimaryScreenPositionProvider PositionProvider { get; set; } = new PrimaryScreenPositionProvider(Corner.TopRight, 10, 10);
    }

    public class DisplayOptions
    {
        /// <summary>Width of each toast window, in device-independent pixels.</summary>
        public double Width { get; set; } = 250;
    }
}
