/*
 * Supplies the Refills tab for the main tab control and paints its background with a faded image
 * chosen per market. The constructor draws the background once for the current market. It then
 * listens for application property changes, so a change to "Market" redraws the background with
 * the same image name. The tab's data context is an empty view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

using MahApps.Metro.IconPacks;

using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Local;

namespace PrideNix.DesktopApp.Plugins.Refills.Views.Controls
{
    /// <summary>
    /// Interaction logic for MainRefillsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class MainRefillsControl : UserControl, ITabView, INotifyPropertyChanged
    {

        public MainRefillsControl()
        {
            InitializeComponent();

            this.DataContext = new Vm();

            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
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
        /// Builds a VisualBrush around a clipping grid that holds the image, then assigns it as the
        /// control's background. The whole build runs inside CheckAndInvoke.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                VisualBrush brush = new VisualBrush
                {
                    Stretch = Stretch.UniformToFill
                };

                var container = new Grid
                {
                    ClipToBounds = true
                };

                // The negative margin makes the image 10 units larger than the grid on every side,
                // and the grid's ClipToBounds trims that overflow. UniformToFill then scales the
                // grid to cover the whole control, cropping rather than letterboxing. Opacity .5
                // shows the image at half strength behind the content.
                var img = new Image
                {
                    Margin = new Thickness(-10),
                    Opacity = .5
                };

                // The Uri constructor needs an absolute URI, so BuildImagePath has to return one
                // or this line throws UriFormatException.
                img.Source = new BitmapImage(new Uri(PrideNix.DesktopApp.Core.Local.Images.BuildImagePath(image, market)));

                container.Children.Add(img);
                brush.Visual = container;
                this.Background = brush;
            });
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #region ITabView

        public string ViewId
        {
            get { return "ClientRefillsTab"; }
        }

        public string TabToolTip
        {
            get { return "Refills"; }
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.Pill; }
        }

        #endregion


        #region IOrderedView

        /// <summary>
        /// Fixed slot 4 among the ordered views; the plugin's settings control uses slot 2.
        /// </summary>
        public int PreferedPosition
        {
            get { return 4; }
        }

        #endregion

        public class Vm
        {
            public Vm()
            { }

        }
    }
}
