using System.Reflection;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// Mono's WindowsBase lacks a type that WPF's Animatable names, so under Mono a Brush can never
    /// be set up: once some code tries, a class with Brush fields that is not loaded yet cannot
    /// load any more. Chat's Message is the program's one such class; it is loaded before any test.
    /// </summary>
    internal static class MonoTypeLoading
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LoadClassesWithBrushFields()
        {
            typeof(Message).GetFields(BindingFlags.Static | BindingFlags.NonPublic);
        }
    }
}
