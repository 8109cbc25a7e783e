/*
 * Collects string constants, each equal to its own name, that name where an application view is
 * placed; the private constructor stops instances being created outside the class.
 */
namespace PrideNix.DesktopApp.Core.Views
{
    public class UILocation
    {
        private UILocation()
        {
        }

        public const string MainTabControl = "MainTabControl";
        public const string MainWindowTopBar = "MainWindowTopBar";
        public const string PrepareActionFlyout = "PrepareActionFlyout";
        public const string MainWindowFlyout = "MainWindowFlyout";
        public const string SettingsWindow = "SettingsWindow";
        public const string ApplicationTiles = "ApplicationTiles";
    }
}
