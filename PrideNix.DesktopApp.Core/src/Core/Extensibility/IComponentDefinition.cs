/*
 * Contract giving a component's name and type as read-only strings.
 */
using PrideNix.DesktopApp.Core.Plugins;

namespace PrideNix.DesktopApp.Core.Extensibility
{
    public interface IComponentDefinition
    {
        string Name { get; }
        string ComponentType { get; }

    }
}
