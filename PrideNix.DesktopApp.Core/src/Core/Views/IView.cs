/*
 * Base view contract, exposing only a read-only string identifier.
 */
namespace PrideNix.DesktopApp.Core.Views
{
    public interface IView
    {
        string ViewId { get; }
    }
}
