/*
 * Picks black or white text for a background colour from its weighted brightness.
 */
using System.Windows.Media;

namespace PrideNix.DesktopApp.Plugins.OlsAppointments.Views.Converters
{
    public static class IdealTextColor 
    {
        public static Color FindBestContrast(Color backGroundColor)
        {
            var luminance = System.Convert.ToInt32(((backGroundColor.R * 0.299) + (backGroundColor.G * 0.587) + (backGroundColor.B * 0.114)));
            // Black wins only when luminance exceeds 150; pure white scores 255 and gets black.
            return (255 - luminance) < 105 ? Color.FromRgb(0, 0, 0) : Color.FromRgb(255, 255, 255);
        }
    }
}
