/*
 * Contract exposing a plugin's name as a read-only string.
 */
namespace PrideNix.DesktopApp.Core.Extensibility
{
    public interface IPluginDefinition
    {
        string Name { get; }

    }
}
