/*
 * MEF export attributes that register a class under a contract type. Through MetadataAttribute
 * they publish their properties as export metadata: a plugin name, a component name and type, and
 * for UI components a location, icon and label. ApplicationComponentType holds the string values
 * expected in ComponentType and cannot be instantiated.
 */
using System;
using System.ComponentModel.Composition;

namespace PrideNix.DesktopApp.Core.Extensibility
{
    [AttributeUsage(AttributeTargets.Class)]
    [MetadataAttribute]
    public class ExportPlugin : ExportAttribute, IPluginDefinition
    {
        /// <summary>
        /// The type becomes the export contract, and the name travels as metadata.
        /// </summary>
        public ExportPlugin(Type type, string name) : base(type)
		{
            this.Name = name;
		}

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    [MetadataAttribute]
    public class ExportApplicationComponent : ExportAttribute, IComponentDefinition
    {
        public ExportApplicationComponent(Type type, string name, string componentType) : base(type)
        {
            this.Name = name;
            this.ComponentType = componentType;
        }

        public string Name { get; set; }
        public string ComponentType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    [MetadataAttribute]
    public class ExportUIApplicationComponent : ExportApplicationComponent, IUIComponentDefinition
    {
        /// <summary>
        /// Icon and Label are not set here and stay null unless given as named attribute arguments.
        /// </summary>
        public ExportUIApplicationComponent(Type type, string name, string componentType, string UILocationName) : base(type, name, componentType)
        {
            this.UILocationName = UILocationName;
        }

        public string UILocationName { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
    }

    public class ApplicationComponentType
    {
        public const string Api = "Api";
        public const string Controller = "Controller";
        public const string UIComponent = "UIComponent";

        private ApplicationComponentType() {}
    }
}
