/*
 * Picks white or black as the foreground colour that stands out best against a given background,
 * using a weighted brightness of its RGB channels.
 */
using System;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Utils
{
    public class ColorUtils
    {
        public static System.Windows.Media.Color FindBestContrast(System.Windows.Media.Color backGroundColor)
        {
            // Weighted luma on a 0–255 scale, rounded to an integer; for example, red (255,0,0)
            // gives 76 and yellow (255,255,0) gives 226.
            var brightness = Convert.ToInt32((backGroundColor.R * 0.299) + (backGroundColor.G * 0.587) + (backGroundColor.B * 0.114));
            var difference = 255 - brightness;

            // The test passes when brightness is 150 or less: red gives a difference of 179 and
            // gets white, while yellow gives 29 and gets black.
            if (difference >= 105)
            {
                return System.Windows.Media.Color.FromRgb(255, 255, 255);
            }
            else
            {
                return System.Windows.Media.Color.FromRgb(0, 0, 0);
            }
        }
    }
}
