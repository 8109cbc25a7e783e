namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Views.Converters
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Ideal Text Color... Decides what text color to use based on that background color
    /// </summary>
    public static class IdealTextColor
    {
        /// <summary>
        /// Find the ideal text color based on the background color.
        /// </summary>
        /// <param name="backGroundColor">The background color.</param>
        /// <returns></returns>
        public static System.Windows.Media.Color FindBestContrast(System.Windows.Media.Color backGroundColor)
        {
            // Counting the perceptive luminance - human eye favors green color...
            int luminance = Convert.ToInt32((backGroundColor.R * 0.299) + (backGroundColor.G * 0.587) + (backGroundColor.B * 0.114));

            // The test is true when luminance is above 150, which gives black text. Yellow
            // (255,255,0) gives 76.2 + 149.7 = 226, so black. Mid-grey (128,128,128) gives 128, so
            // white.
            if (255 - luminance < 105)
            {
                return Color.FromRgb(0, 0, 0);
            }

            return Color.FromRgb(255, 255, 255);
        }
    }
}
