namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Views.Controls
{
    using PrideNix.DesktopApp.Core;
    using PrideNix.DesktopApp.Core.Controllers;
    using PrideNix.DesktopApp.Core.Models;
    using PrideNix.DesktopApp.Core.Views;
    using MahApps.Metro.Controls.Dialogs;
    using MahApps.Metro.IconPacks;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for MainOlsAppointmentControl.xaml
    /// </summary>
    /// <seealso cref="UserControl" />
    /// <seealso cref="ITabView" />
    /// <seealso cref="IView" />
    /// <seealso cref="IOrderedView" />
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class MainOlsAppointmentControl : UserControl, ITabView, IView, IOrderedView, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="property">The property.</param>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainOlsAppointmentControl"/> class.
        /// </summary>
        public MainOlsAppointmentControl()
        {
            InitializeComponent();
            // The view model is empty, so nothing in this control binds to data.
            this.DataContext = new Vm();
            // The image path depends on the market, so the background is built here and rebuilt
            // when Market changes.
            this.SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        /// <summary>
        /// Handles the ApplicationPropertyChanged event of the Instance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="propertyname">The propertyname.</param>
        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            // Only Market changes rebuild the background. All other application property changes
            // are ignored.
            if (propertyname == nameof(ApplicationController.Instance.Market))
            {
                this.SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Sets the background.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="market">The market.</param>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                // The image sits in a clipped Grid inside a VisualBrush. UniformToFill fills the
                // control without distortion. The -10 margin pushes each edge 10 px past the clip,
                // and 0.5 opacity fades the picture behind content.
                VisualBrush myVisualBrush = new VisualBrush() { Stretch = Stretch.UniformToFill };
                Grid myGrid = new Grid() { ClipToBounds = true };
                Image bgImage = new Image() { Margin = new Thickness(-10), Opacity = 0.5 };

                // The Uri(string) constructor throws UriFormatException unless BuildImagePath
                // returns an absolute path or URI.
                bgImage.Source = new BitmapImage(new System.Uri(Core.Local.Images.BuildImagePath(image, market)));

                myGrid.Children.Add(bgImage);
                myVisualBrush.Visual = myGrid;
                this.Background = myVisualBrush;
            });
        }

        #region ITabView Members

        /// <summary>
        /// Gets the view identifier.
        /// </summary>
        /// <value>
        /// The view identifier.
        /// </value>
        public string ViewId
        {
            get { return "OlsAppointmentsTab"; }
        }

        /// <summary>
        /// Gets the tab tool TIP.
        /// </summary>
        /// <value>
        /// The tab tool TIP.
        /// </value>
        public string TabToolTip
        {
            get { return "OLS Appointments"; }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.DesktopMac; }
        }

        /// <summary>
        /// Gets or gives the Preferred relative Tab Position (left to right presentation) of this plugin. Choose any value between 0 and 99. Negative values are used for system defaults.
        /// </summary>
        /// <value>
        /// The preferred position.
        /// </value>
        public int PreferedPosition
        {
            get { return 4; }
        }

        #endregion ITabView Members
        #region vmStuff
        /// <summary>
        /// Class to display in a control
        /// </summary>
        public class Vm
        {
        }
        #endregion
    }
}
