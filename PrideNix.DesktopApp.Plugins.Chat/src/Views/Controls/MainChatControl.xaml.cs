/*
 * Registers the chat screen as a tab in the main tab control, showing a message icon, id "Chat",
 * tooltip "Chat" and preferred position 5. Its background is built like the chat messages
 * background: a half-transparent image chosen by the application's Market value inside a clipping
 * Grid painted through a VisualBrush. That background is rebuilt whenever the application raises a
 * "Market" property change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.IconPacks;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для MainChatControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class MainChatControl : UserControl, ITabView, INotifyPropertyChanged
    {
        /// <summary>
        /// Empty view model used only as DataContext.
        /// </summary>
        public class Vm
        {


            public Vm()
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public MahApps.Metro.IconPacks.PackIconMaterialKind Icon => MahApps.Metro.IconPacks.PackIconMaterialKind.Message;

        public string ViewId => "Chat";

        public string TabToolTip => "Chat";

        public int PreferedPosition => 5;

        public MainChatControl()
        {
            InitializeComponent();
            this.DataContext = new Vm();
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            // Subscribed once in the constructor; there is no Loaded/Unloaded pairing here, so the
            // handler stays for the control's lifetime.
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if(propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Same construction as the chat messages background: a -10 margin overhang clipped by the
        /// Grid and 0.5 opacity, replacing the whole brush each call.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                VisualBrush vb = new VisualBrush { Stretch = Stretch.UniformToFill };
                Grid backgroundTile = new Grid()
                {
                    ClipToBounds = true,
                };
                Image backgroundImage = new Image
                {
                    Margin = new Thickness(-10),
                    Opacity = 0.5,

                };
                backgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Images.BuildImagePath(image, market)));

                backgroundTile.Children.Add(backgroundImage);

                vb.Visual = backgroundTile;

                this.Background = vb;
            });

        }
    }
}
