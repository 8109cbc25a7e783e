/*
 * Hosts the OLS appointments tab in the main tab control and paints its background from a
 * market-specific image. The constructor builds the background once and subscribes to application
 * property changes, so a Market change rebuilds it. The nested Vm holds no state and only serves
 * as the DataContext. The ITabView members supply the tab's fixed id, tooltip, icon and position.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.IconPacks;


namespace PrideNix.DesktopApp.Plugins.OlsAppointments.Views.Controls
{
    /// <summary>
    /// Interaction logic for MainOlsAppointmentControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class MainOlsAppointmentControl : UserControl, ITabView, IView, IOrderedView, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public MainOlsAppointmentControl()
        {
            InitializeComponent();
            DataContext = new Vm();
            // The background uses the market current at construction; later market changes arrive
            // through the handler below.
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            // Only the "Market" notification matters here; any other application property name is
            // ignored, and the same image name is reused so only the market part of the path
            // changes.
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg",
                    ApplicationController.Instance.Market);
            }
        }


        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>

            {
                // The image sits in a clipped Grid wrapped by a VisualBrush, so UniformToFill
                // scales the whole grid to cover the control.
                VisualBrush myVisualBrush = new VisualBrush()
                { Stretch = Stretch.UniformToFill };
                Grid myGrid = new Grid() { ClipToBounds = true };
                // The negative margin of 10 on every side pushes the image past the grid edges and
                // ClipToBounds trims the overhang, so the half-transparent picture fills the grid
                // edge to edge.
                Image myImage = new Image()
                {
                    Margin = new Thickness(-10,-10,-10,-10),
                    Opacity = 0.5
                };


                // Images.BuildImagePath combines image name and market into a path; the Uri
                // constructor throws if that string is not a valid absolute URI.
                myImage.Source = new BitmapImage(
                    new Uri(Images.BuildImagePath(image, market)));

                myGrid.Children.Add(myImage);
                myVisualBrush.Visual = myGrid;
                this.Background = myVisualBrush;
            });
        }
        public string ViewId => "OlsAppointmentsTab";

        public string TabToolTip => "OLS Appointments";

        public PackIconMaterialKind Icon => PackIconMaterialKind.AlphaAboxRed;

        /// <summary>
        /// The position this tab asks for among the ordered views.
        /// </summary>
        public int PreferedPosition => 4;


        public class Vm
        {
            public Vm() { }
        }
    }
}
