/*
 * Builds the start tab from three pieces. The tiles from ApplicationTilesController are bound in
 * PreferedPosition order. The background is a half-transparent image chosen by the current Market.
 * A five-second timer switches the content of random tiles. The constructor sets these up in order
 * (tiles, timer, background) and then subscribes to ApplicationController's property-change and
 * login events, so a Market change rebuilds the background and a login re-sorts the bound
 * collection in place. System.Timers.Timer ticks arrive on a thread-pool thread, so the tile
 * updates go through CheckAndInvoke, as the background work does.
 */
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Tiles;
using MahApps.Metro.IconPacks;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Utils;
using System.Collections.ObjectModel;
using System.Threading;
using PrideNix.DesktopApp.Core.Controllers;
using System.Windows.Interop;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for AppTilesControl.xaml
    /// </summary>

    [ApplicationView(UILocation = "MainTabControl")]
    public partial class AppTilesControl : UserControl, ITabView, INotifyPropertyChanged
    {
        private static Logger _logger = new Logger(typeof(AppTilesControl));

        /// <summary>
        /// Reused across timer ticks to decide which tiles switch content.
        /// </summary>
        private System.Random rand = new Random();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.ApplicationImport; }
        }

        public string ViewId
        {
            get { return "Tiles"; }
        }

        public string TabToolTip
        {
            get { return "Start"; }
        }

        public int PreferedPosition { get { return 0; } }

        /// <summary>
        /// Started once by InitTilesTimer and never stopped in this class. Ticks while the control
        /// is hidden do nothing because the callback checks IsVisible.
        /// </summary>
        private System.Timers.Timer TilesTimer;


        public AppTilesControl()
        {
            InitializeComponent();

            this.BuildTiles();
            this.InitTilesTimer();
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            ApplicationController.Instance.Login += Instance_Login;
        }

        private void Instance_Login(object sender, ApplicationLoginEventArgs args)
        {
            // Only an ObservableCollection<Tile> is re-sorted, and any other ItemsSource is left
            // untouched. Subtracting positions gives ascending order: positions 3 and 1 give 2, so
            // the tile at 1 comes first.
            var collection = TilesItemsControl.ItemsSource as ObservableCollection<Tile>;
            if (collection != null)
            {
                collection.Sort((tile1, tile2) => { return tile1.PreferedPosition - tile2.PreferedPosition; });
            }
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Both parameters go to Images.BuildImagePath, and the result must be an absolute URI
        /// string or the Uri constructor throws.
        /// </summary>
        private void SetBackground(string image=null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() => {
                var brush = new VisualBrush();
                brush.Stretch = Stretch.UniformToFill;
                var grid = new Grid() { ClipToBounds = true, };
                var img = new Image();
                // The -10 margin makes the image 10 pixels larger than the grid on every side, and
                // the grid's ClipToBounds cuts that overflow off.
                img.Margin = new Thickness(-10);
                // Half opacity dims the picture behind the tiles.
                img.Opacity = 0.5d;
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);

                brush.Visual = grid;
                this.Background = brush;
            });
        }

        private void InitTilesTimer()
        {
            // The null check makes a second call harmless, so at most one timer and one Elapsed
            // handler exist.
            if (this.TilesTimer == null)
            {
                this.TilesTimer = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
                this.TilesTimer.Elapsed += (object sender, ElapsedEventArgs e) => { this.TilesTimerCallback(); };
                this.TilesTimer.Start();
            }
        }

        private void TilesTimerCallback()
        {
            if (this.IsVisible)
            {
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    if (this.TilesItemsControl.ItemsSource != null)
                    {
                        foreach (Tile tile in this.TilesItemsControl.ItemsSource)
                        {
                            // Next(0, 100) returns 0 to 99 and only 36 to 99 pass, so each tile
                            // switches with a 64 percent chance per five-second tick.
                            if (this.rand.Next(0, 100) > 35) { tile.SwitchContent(); }
                        }
                    }
                });
            }
        }

        private void BuildTiles()
        {
            var tiles = ApplicationController.Instance.GetController<ApplicationTilesController>().Items;
            // Sorts the controller's collection itself before binding it, so the instance the
            // login handler later re-sorts is the one on screen.
            tiles.Sort((tile1, tile2) => { return tile1.PreferedPosition - tile2.PreferedPosition; });
            TilesItemsControl.ItemsSource = tiles;
        }

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext identifies its tile, and elements whose
            // DataContext is not a Tile are ignored.
            var tile = (sender as Control).DataContext as Tile;
            if (tile != null)
            {
                tile.OnClick(sender, e);
            }
        }
    }
}
