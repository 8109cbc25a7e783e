/*
 * Picks white or black text for a background, using the Rec. 601 luma weights.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Converters
{
    public static class IdealTextColor
    {
        public static Color FindBestContrast(Color backGroundColor)
        {
            var luminance = Convert.ToInt32(backGroundColor.R * 0.299 + backGroundColor.G * 0.587 + backGroundColor.B * 0.114);
            var rgbNegativeColor = 255 - luminance;
            // Luminance 150 or less gives white. For example, pure red gives 76, and 255 − 76 =
            // 179, so the text is white.
            if (rgbNegativeColor >= 105)
            {
                return Color.FromRgb(255, 255, 255);
            }
            return Color.FromRgb(0, 0, 0);
        }
    }
}
