namespace PrideNix.DesktopApp.Core.Plugins
{
    /// <summary>
    /// Base of the interfaces through which one plugin is reached by another by name
    /// (ApplicationController.GetPluginAs); the plugin need not implement them itself.
    /// </summary>
    public interface IPluginInterface
    {
    }
}
