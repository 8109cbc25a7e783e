namespace PrideNix.DesktopApp.Core.Views
{
    /// <summary>
    /// Marks a plugin's settings view, which is loaded even when the plugin is not active so it
    /// can be switched back on.
    /// </summary>
    public interface IPluginSettingView
    {
    }
}
