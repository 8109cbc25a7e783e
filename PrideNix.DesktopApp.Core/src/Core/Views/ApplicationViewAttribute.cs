/*
 * Declares an attribute carrying a UILocation string, and a pairing of that attribute with a
 * control type.
 */
using System;

namespace PrideNix.DesktopApp.Core.Views
{
    public class ApplicationViewAttribute : Attribute
    {
        public string UILocation { set; get; }

    }
    public class ApplicationViewDefinition
    {
        public ApplicationViewAttribute Attribute { set; get; }
        public Type ControlType { set; get; }
    }
}
