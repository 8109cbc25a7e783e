/*
 * Shows a main-tab panel whose background is a half-transparent image chosen by the application's
 * current market, and repaints it whenever the application reports that Market has changed. The
 * constructor sets an empty view model as DataContext, paints the first background, then
 * subscribes to the application controller's property-change event. The read-only tab properties
 * give the host this view's id, tooltip, icon and preferred position.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.Reviews.Models;
using MahApps.Metro.IconPacks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Local;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Controls
{
	/// <summary>
	/// Interaction logic for MainReviewsControl.xaml
	/// </summary>
	[ApplicationView(UILocation = "MainTabControl")]
	public partial class MainReviewsControl : UserControl, ITabView, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string property = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}

		public MainReviewsControl()
		{
			InitializeComponent();
			DataContext = new Vm();
			// The first paint happens here, because the handler below only reacts to later Market
			// changes.
			SetBackground("Bg1.jpg", ApplicationController.Instance.Market);

			ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
		}

		private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
		{
			// Any other application property name is ignored, so only a market switch rebuilds the
			// brush.
			if (propertyname == nameof(ApplicationController.Instance.Market))
			{
				SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
			}
		}

		private void SetBackground(string image = null, string market = null)
		{
			ApplicationController.Instance.CheckAndInvoke(() =>
			{
				VisualBrush brush = new VisualBrush();
				brush.Stretch = Stretch.UniformToFill;

				Grid grid = new Grid() { ClipToBounds = true };

				// The negative margin lets the image overflow the grid by 10 units on each side,
				// and the grid's ClipToBounds trims that overflow at the edges.
				Image bgimage = new Image() { Margin = new Thickness(-10), Opacity = 0.5 };
				bgimage.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
				grid.Children.Add(bgimage);

				// UniformToFill scales the grid to cover the whole control, cropping instead of
				// leaving empty bands.
				brush.Visual = grid;
				Background = brush;
			});
		}

		public string ViewId => "ClientReviewsTab";
		public string TabToolTip => "Client Reviews";
		public PackIconMaterialKind Icon => PackIconMaterialKind.ThumbUpOutline;
		public int PreferedPosition => 4;


		/// <summary>
		/// This type has no members and only serves as the DataContext.
		/// </summary>
		public class Vm
		{

		}
	}
}
