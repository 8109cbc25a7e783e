/*
 * Flyout view contract with a theme, an editable title and property-change notification.
 */
using MahApps.Metro.Controls;
using System.ComponentModel;

namespace PrideNix.DesktopApp.Core.Views
{
    public interface IFlyout : IView,INotifyPropertyChanged
    {
        FlyoutTheme Theme { get; }
        string FlyoutTitle { get; set; }
    }

}
