/*
 * Builds the application main menu as a lazily created singleton list of items that the window can
 * bind to. Each item goes in at index 0, so the constructor adds entries in reverse of display
 * order. If the queued insertions run in call order, the list reads: separator, Notifications,
 * Schedule, Client Search, Reminders, separator, Feedback, Settings, Quit. Items added later
 * through AddMenuItem land above all of these. The reminders entry takes its label from the
 * "reminders" label and follows changes to the Labels property.
 */
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Views.Commands;
using PrideNix.DesktopApp.Core.Views.Menus;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Controllers
{
	/// <summary>
	/// MainMenuController holds a collection of menu items to to display on the application main menu
	/// it can be injected with items of type <see cref="IApplicationMenuItem"/>
	/// </summary>
	public class MainMenuController : ControllerBase
	{
		#region CONTROLLERBASE IMPLEMENTATION
		/// <summary>
		/// Controller Initialization.  Does Nothing
		/// </summary>
		public override void Init()
		{
			base.Init();
		}
		#endregion

		#region Data
		/// <summary>
		/// Gets the collection of items
		/// </summary>
		public ObservableCollection<IApplicationMenuItem> Items { get; private set; }

        /// <summary>
        /// Adds a menu item to the menu
		/// </summary>
		/// <param name="item"></param>
		public void AddMenuItem(IApplicationMenuItem item)
		{
			// The insertion is handed to ApplicationController.Instance.CheckAndInvoke rather than
			// run directly on the collection.
			ApplicationController.Instance.CheckAndInvoke(new Action(() => this.Items.Insert(0, item)));
		}
		#endregion
		#region Constructor


		/// <summary>
		/// Instantiates the controller.
		/// </summary>
		public MainMenuController()
		{
            // Must exist before the first AddMenuItem call below, which inserts into it.
            this.Items = new ObservableCollection<IApplicationMenuItem>();
			
			// Added first, so it ends up last in the list.
			this.AddMenuItem(new ApplicationMenuItem()
			{
				Label = "Quit",
				Icon = PackIconMaterialKind.ExitToApp,
				IconColor = Color.FromRgb(178, 0, 0),
				Command = new RelayCommand(obj =>
				{
					Application.Current.Shutdown();
				})
			});

			this.AddMenuItem(new ApplicationMenuItem()
			{
				Label = "Settings",
                Icon = PackIconMaterialKind.Settings,
				IconColor = Colors.Black,
				Command = new RelayCommand(obj => {
					ApplicationController.Instance.MainWindow.ShowSettings();
				})
			});

			this.AddMenuItem(new ApplicationMenuItem()
			{
				Label = "Feedback",
				Icon = PackIconMaterialKind.MessageBulleted,
				IconColor = Colors.Black,
				Command = new RelayCommand(obj => {
					ApplicationController.Instance.MainWindow.ShowFeedback();
				})
			});

			// After the reversal, this separator sits between Reminders above it and Feedback,
			// Settings and Quit below it.
			this.AddMenuItem(new ApplicationMenuSeparator());

			var remindersMenuItem = new ApplicationTabSelectMenuItem()
			{
				Label = "Reminders",
				TabName = "Reminders",
				Icon = PackIconMaterialKind.GiftOutline,
				IconColor = Color.FromRgb(0, 93, 255)
			};

			#region Reminders Menu Item
			// Overrides the default "Reminders" label when the labels contain a "reminders" entry.
			var dict = ApplicationController.Instance.Labels;
			if (dict.ContainsKey("reminders"))
			{
				remindersMenuItem.Label = (string)dict["reminders"];
			}

			// Reassigns the captured dict local on each Labels change and relabels the same item
			// instance already in the list.
			ApplicationController.Instance.ApplicationPropertyChanged += (sender, propertyname) => {
				if (propertyname == AppSettings.Labels)
				{
					dict = ApplicationController.Instance.Labels;
					if (dict.ContainsKey("reminders"))
					{
						remindersMenuItem.Label = (string)dict["reminders"];
					}
				}
			};

			this.AddMenuItem(remindersMenuItem);
			#endregion Reminders Menu Item


			this.AddMenuItem(new ApplicationTabSelectMenuItem()
			{
				Label = "Client Search",
				TabName = "ClientSearch",
                Icon = PackIconMaterialKind.AccountGroup,
				IconColor = Color.FromRgb(0, 93, 255)
			});

			this.AddMenuItem(new ApplicationTabSelectMenuItem()
			{
				Label = "Schedule",
                Icon = PackIconMaterialKind.CalendarClock,
				IconColor = Color.FromRgb(0, 93, 255),
				TabName = "Appointments"
			});

			this.AddMenuItem(new ApplicationTabSelectMenuItem()
			{
				Label = "Notifications",
				TabName = "Notifications",
				Icon = PackIconMaterialKind.Bell,
				IconColor = Color.FromRgb(0, 93, 255)
			});

			// Added last, so this separator ends up at the top.
			this.AddMenuItem(new ApplicationMenuSeparator());
		}
        #endregion
        #region Singleton

        // Singleton Pattern
        private static MainMenuController _mainMenuController = null;
        private static object instanceLocker = new object();

        /// <summary>
        /// Singleton instance of main menu controller
        /// </summary>
        public static MainMenuController Instance
        {
			get
			{
				// Same double-checked locking as the tiles controller: only the first caller under
				// the lock builds the menu.
				if (_mainMenuController == null)
				{
					lock (instanceLocker)
					{
						if (_mainMenuController == null)
						{
							_mainMenuController = new MainMenuController();
						}
					}
				}
				return _mainMenuController;
			}
		}
        #endregion
    }
}
