/*
 * Hosts the confirmations view as a tab in the main tab control, reporting a fixed id, tooltip,
 * icon and preferred position through ITabView. It redraws its background image whenever the
 * application's market changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using System;
using System.Windows.Media;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Local;
using System.Windows.Media.Imaging;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Controls
{
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class MainAppointmentConfirmationsControl : UserControl, ITabView, INotifyPropertyChanged
    {
        /// <summary>
        /// This class has no members. An instance serves only as the DataContext for the tab's
        /// bindings.
        /// </summary>
        public class Vm
        {
            public Vm()
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public MainAppointmentConfirmationsControl()
        {
            InitializeComponent();
            DataContext = new Vm();
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }
        /// <summary>
        /// Builds the same half-transparent, edge-clipped image brush as the list control, on the
        /// UI thread via CheckAndInvoke.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                var backgroundBrush = new VisualBrush {Stretch = Stretch.UniformToFill};
                var grid = new Grid { ClipToBounds = true };
                var img = new Image { Margin = new Thickness(-10), Opacity = 0.5 };
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);
                backgroundBrush.Visual = grid;
                Background = backgroundBrush;
            });
        }

        public string ViewId
        {
            get { return "AppointmentConfirmationsTab"; }
        }

        public string TabToolTip
        {
            get { return "Confirmations"; }
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.ClockOutline; }
        }

        public int PreferedPosition
        {
            // A fixed preferred position that the host uses to order this tab among the others.
            get { return 4; }
        }
    }
}
