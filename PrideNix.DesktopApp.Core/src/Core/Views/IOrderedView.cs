/*
 * Declares a read-only integer that implementers expose as their preferred ordering position.
 */
namespace PrideNix.DesktopApp.Core.Views
{
    public interface IOrderedView
    {
        int PreferedPosition { get; }
    }
}
