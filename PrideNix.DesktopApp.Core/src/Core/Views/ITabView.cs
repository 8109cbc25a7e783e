/*
 * Tab views combine id, preferred position and change notification with an icon and tooltip.
 */
using MahApps.Metro.IconPacks;
using System.ComponentModel;

namespace PrideNix.DesktopApp.Core.Views
{
    public interface ITabView : IView, IOrderedView, INotifyPropertyChanged
    {
        PackIconMaterialKind Icon { get;}
        string TabToolTip { get; }
    }
}
