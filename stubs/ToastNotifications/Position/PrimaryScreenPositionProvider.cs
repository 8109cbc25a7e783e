// Stand-in for the ToastNotifications library (not served by any package registry here): toasts
// stack from a corner of the primary screen's work area, offsetX / offsetY pixels in from it, the
// newest one nearest the corner. The work area is read only when a toast is placed, so creating a
// provider touches no WPF type.
using System.Windows;

namespace ToastNotifications.Position
{
    public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }

    public class PrimaryScreenPositionProvider
    {
        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY)
        {
            Corner = corner;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public Corner Corner { get; }

        public double OffsetX { get; }

        public double OffsetY { get; }

        /// <summary>Top left point of a toast of the given size that has <paramref name="stacked"/> pixels of toasts between it and the corner.</summary>
        internal Point GetPosition(double width, double height, double stacked)
        {
            var area = SystemParameters.WorkArea;
            var left = Corner == Corner.TopLeft || Corner == Corner.BottomLeft;
            var top = Corner == Corner.TopLeft || Corner == Corner.TopRight;
            return new Point(
                left ? area.Left + OffsetX : area.Right - OffsetX - width,
                top ? area.Top + OffsetY + stacked : area.Bottom - OffsetY - stacked - height);
        }
    }
}
