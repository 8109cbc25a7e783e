using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Views.Commands;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Views.Menus
{
    /// <summary>
    /// An entry of the tray menu (MainMenuController.Items).
    /// </summary>
    public interface IApplicationMenuItem
    {
    }

    /// <summary>
    /// A line between groups of menu items.
    /// </summary>
    public class ApplicationMenuSeparator : IApplicationMenuItem
    {
    }

    /// <summary>
    /// A menu item with a label and an icon that runs its command.
    /// </summary>
    public class ApplicationMenuItem : IApplicationMenuItem, INotifyPropertyChanged
    {
        private string _label;

        public string Label { get => _label; set { _label = value; OnPropertyChanged(); } }
        public PackIconMaterialKind Icon { get; set; }
        public Color IconColor { get; set; }
        public Brush IconBrush => new SolidColorBrush(IconColor);
        public ICommand Command { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// A menu item that opens the main window at the tab it names.
    /// </summary>
    public class ApplicationTabSelectMenuItem : ApplicationMenuItem
    {
        public string TabName { get; set; }

        public ApplicationTabSelectMenuItem()
        {
            Command = new RelayCommand(obj => ApplicationController.Instance.FireChangeScreenEvent(this, "MainWindow." + TabName));
        }
    }
}
