/*
 * Builds the fixed set of main-window tiles and keeps their text current, shared through a lazily
 * created singleton. The constructor reads ApplicationController.Instance for labels and for its
 * CorePlugin, so both must be ready before Instance is first read. The reminders tile title
 * follows the "reminders" label, both at construction and whenever the Labels property changes.
 * The schedule and clients tiles show counts that are rebuilt from CorePlugin on each of its
 * property changes. The admin tile opens the account's admin page or the stored WebAppUrl setting.
 */
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Views.Tiles;
using MahApps.Metro.IconPacks;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;

namespace PrideNix.DesktopApp.Core.Controllers
{
	/// <summary>
	/// ApplicationTilesController holds a collection of tile items to display on the main window. 
	/// it can be injected with items of type <see cref="Tile"/>
	/// </summary>
    public class ApplicationTilesController : ControllerBase
    {
		private Tile appointmentsTile;
		private Tile clientsTile;
		private Tile remindersTile;
		private Tile webLoginTile;

		/// <summary>
		/// Singleton instance of application tiles controller
		/// </summary>
		public static ApplicationTilesController Instance
		{
			get
			{
				// Double-checked lock: the outer test skips locking once the controller exists,
				// and the inner test stops two threads that both saw null from each building one.
				if (_applicationTilesController == null)
				{
					lock (instanceLocker)
					{
						if (_applicationTilesController == null)
						{
							_applicationTilesController = new ApplicationTilesController();
						}
					}
				}
				return _applicationTilesController;
			}
		}

		#region ControllerBase

		/// <summary>
		/// Controller Initialization.  Does nothing in this class
		/// </summary>
		public override void Init()
		{
			base.Init();
		}
		#endregion

		#region Props

		/// <summary>
		/// Gets the collection of tiles which will appear on the main pane
		/// </summary>
		public ObservableCollection<Tile> Items { get; private set; }
        #endregion

        #region ApplicationTilesController

        private static ApplicationTilesController _applicationTilesController = null;
		private static object instanceLocker = new object();

        /// <summary>
        /// Public constructor: calling it directly creates a separate instance that subscribes to
        /// the same events again.
        /// </summary>
        public ApplicationTilesController()
        {
			Items = new ObservableCollection<Tile>();

			Items.Add(this.appointmentsTile = new Tile() { Background = Colors.Teal,    HorizontalTitleAlignment = HorizontalAlignment.Center, VerticalTitleAlignment = VerticalAlignment.Top, Size = TileSize.Big,   Icon = PackIconMaterialKind.CalendarClock, Title = "Schedule",     MainWindowTab = "Appointments",   PreferedPosition = 0 });
			Items.Add(this.clientsTile =      new Tile() { Background = Colors.Orange,    HorizontalTitleAlignment = HorizontalAlignment.Center, VerticalTitleAlignment = VerticalAlignment.Top, Size = TileSize.Small,   Icon = PackIconMaterialKind.AccountGroup,  Title = "Clients",      MainWindowTab = "ClientSearch",   PreferedPosition = 1 });
			Items.Add(this.remindersTile =    new Tile() { Background = Colors.DodgerBlue,HorizontalTitleAlignment = HorizontalAlignment.Center, VerticalTitleAlignment = VerticalAlignment.Top, Size = TileSize.Small,   Icon = PackIconMaterialKind.GiftOutline,   Title = "Reminders",    MainWindowTab = "Reminders",      PreferedPosition = 2 });


			// Labels may be null or lack the key, and in either case the default "Schedule"-style
			// title "Reminders" stays.
			var dict = ApplicationController.Instance.Labels;
			if (dict != null && dict.ContainsKey("reminders"))
			{
				this.remindersTile.Title = (string)dict["reminders"];
			}

			// The handler captures this controller, so ApplicationController's event keeps it
			// reachable for as long as that instance holds the subscription.
			ApplicationController.Instance.ApplicationPropertyChanged += (sender, property) => {
				if (property == AppSettings.Labels)
				{
					var labels = ApplicationController.Instance.Labels;
					if (labels != null && labels.ContainsKey("reminders"))
					{
						this.remindersTile.Title = (string)labels["reminders"];
					}
				}
			};

			// webapp login option
			webLoginTile = new Tile() { Background = Colors.Gray, HorizontalTitleAlignment = HorizontalAlignment.Center, VerticalTitleAlignment = VerticalAlignment.Top, Size = TileSize.Small, Icon = PackIconMaterialKind.WebBox, Title = "Practice Admin", PreferedPosition = 100 };
			// Registers the default only when no WebAppUrl setting exists yet, and adding it
			// writes the settings file.
			AppSettings.Instance.AddDefaultSetting(AppSettings.WebAppUrl, @"https://admin.example/pfb/menu2.aspx");
			webLoginTile.Click += WebLoginTile_Click;
			Items.Add(webLoginTile);


			// Any property change on the plugin rebuilds both tiles, whatever property was named.
			ApplicationController.Instance.GetPlugin<CorePlugin>().PropertyChanged += this.CorePlugin_PropertyChanged;
		}

		private void CorePlugin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var plugin = (CorePlugin)sender;

			this.appointmentsTile.TextAlignment = TextAlignment.Center; 
			// Markup is built from the counts: with 5 today and 2 remaining the text is <span
			// size='28'>5 </span><span size='25'>Today</span><br/><span size='16'>2
			// remaining</span>.
			this.appointmentsTile.TileText = "<span size='28'>" + plugin.TotalAppointmentsToday + " </span><span size='25'>Today</span>" + 
				"<br/>" + 
				"<span size='16'>" + plugin.TotalAppointmentsRemaining + " remaining</span>";

			this.clientsTile.TextAlignment = TextAlignment.Center;
			this.clientsTile.TileText = "<span size='25'>" + plugin.NumberOfClients + "</span>";
		}

		private void WebLoginTile_Click(object sender, RoutedEventArgs e)
		{
			var url = AppSettings.Instance.GetSetting<string>(AppSettings.WebAppUrl);
			// The account's admin page wins. If ConnectionData, Account or AdminPageUrl is null,
			// the WebAppUrl setting is opened instead.
			var adminPageUrl = ApplicationController.Instance.ConnectionData?.Account?.AdminPageUrl;
			_logger.Debug(() => $"Going to admin web page at {adminPageUrl ?? url}");
			Process.Start(adminPageUrl ?? url);
		}

		private void SettingsTile_Click(object sender, RoutedEventArgs e)
		{
			ApplicationController.Instance.MainWindow.ShowSettings();
		}

		private static Logger _logger = new Logger(typeof(ApplicationTilesController));
		#endregion
	}
}
