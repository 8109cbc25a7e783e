/*
 * Component definition that adds a UI location name, an icon and a label.
 */
using PrideNix.DesktopApp.Core.Plugins;

namespace PrideNix.DesktopApp.Core.Extensibility
{
    public interface IUIComponentDefinition : IComponentDefinition
    {
        string UILocationName { get; }
        string Icon { get; }
        string Label { get; }

    }

}
