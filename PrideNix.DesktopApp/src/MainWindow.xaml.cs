/*
 * Hosts the application's main window, which fills its tab strip, a prepare-action tab control and
 * a set of side flyouts with views that ApplicationController supplies under the keys
 * MainTabControl, PrepareActionFlyout and MainWindowFlyout. The window is sized and centred on
 * construction, and the Loaded handler subscribes to the controller's events, builds those three
 * areas and starts a login when no connection exists. Login events rebuild the same areas, and
 * screen-change events pick a tab or flyout by the names given to the wrappers at build time.
 * Closing only minimizes the window, so it stays alive until Application.Current.Shutdown is
 * called. LoginDialog serializes login attempts through a lock-guarded flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Models;
using System.Windows.Interop;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Views.Interfaces;
using PrideNix.DesktopApp.Core.Views;

using MahApps.Metro.IconPacks;

namespace PrideNix.DesktopApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IMainWindow
    {
        /// <summary>
        /// Set and cleared only in LoginDialog; loginLock guards the check-and-set so two
        /// concurrent callers cannot both start a login.
        /// </summary>
        private bool loginInProgress;
        private readonly object loginLock = new object();
        private static Logger _logger = new Logger(typeof(MainWindow));

        public MainWindow()
        {
            InitializeComponent();
            var workingArea = SystemParameters.WorkArea;
            // Height starts at 90 % of the work area and is then clamped to 600–768; e.g. a
            // 1040-pixel work area gives 1040 - 104 = 936, which is cut to 768.
            var height = workingArea.Height - (workingArea.Height * 0.10);
            var width = workingArea.Width - (workingArea.Height * 0.30);
            if (height > 768)
                height = 768;
            if (width > 1024)
                width = 1024;
            if (height < 600)
                height = 600;
            if (width < 800)
                width = 800;
            Height = height;
            Width = width;

            // Centres the window inside the work area's size: a 1920-wide area with Width 1024
            // gives Left = 960 - 512 = 448.
            Left = workingArea.Width / 2d - Width / 2d;
            Top = workingArea.Height / 2d - Height / 2d;
            // SaveWindowPosition is a MetroWindow setting; it is set to false here so the size and
            // position computed above are used.
            SaveWindowPosition = false;
            // The build and subscription work waits for Loaded so the named controls from the XAML
            // exist.
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Rebuilds the prepare-action tabs from scratch, so calling it again after a login
        /// replaces the tabs instead of adding to them. Views that already are TabItems are added
        /// as they are; others are wrapped in a 45-pixel-high tab with an icon header.
        /// </summary>
        private void BuildPrepareActionFlyoutTabs()
        {
            var flyoutViews = ApplicationController.Instance.GetViews("PrepareActionFlyout", false);

            // Existing Tabs
            PrepareActionTabControl.Items.Clear();
            foreach (var flyoutView in flyoutViews)
            {
                if (flyoutView is TabItem)
                {
                    PrepareActionTabControl.Items.Add(flyoutView);
                }
                else
                {
                    var tabItem = new TabItem();
                    tabItem.Height = 45;
                    // The tab takes the view's ViewId as its Name, so the cast throws for a view
                    // that is neither a TabItem nor an IView.
                    tabItem.Name = ((IView)flyoutView).ViewId;
                    // ImageMultiple is the fallback icon for views that do not implement ITabView.
                    var icon = PackIconMaterialKind.ImageMultiple;
                    if (flyoutView is PrideNix.DesktopApp.Core.Views.ITabView tabFlyoutView)
                    {
                        icon = tabFlyoutView.Icon;
                    }
                    tabItem.Header = new PackIconMaterial() { Kind = icon, Foreground = Brushes.Gray, Width = 25, Height = 25, VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, Margin = new Thickness(5, 5, 10, 5) };
                    tabItem.Content = flyoutView;
                    PrepareActionTabControl.Items.Add(tabItem);
                }
            }
            // Selecting index 0 keeps a tab visible after the Items.Clear above.
            if (PrepareActionTabControl.Items.Count > 0)
            {
                PrepareActionTabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds the main tab strip in the same way as the prepare-action tabs. Wrapped tabs are
        /// named with the view's ViewId, which is the name ShowTab matches and GetActiveTab
        /// returns. TabItems supplied directly keep their own Name.
        /// </summary>
        private void BuildMainTabs()
        {
            var mainViews = ApplicationController.Instance.GetViews("MainTabControl", false);

            // Existing Tabs
            MainTabControl.Items.Clear();
            foreach (var mainView in mainViews)
            {
                if (mainView is TabItem)
                {
                    MainTabControl.Items.Add(mainView);
                }
                else
                {
                    var tabItem = new TabItem();
                    tabItem.Background = Brushes.White;
                    tabItem.Width = 60;
                    tabItem.Name = ((IView)mainView).ViewId;
                    var icon = PackIconMaterialKind.ImageMultiple;
                    if (mainView is PrideNix.DesktopApp.Core.Views.ITabView tabView)
                    {
                        icon = tabView.Icon;
                    }
                    var header = new System.Windows.Controls.Grid();
                    header.Background = Brushes.White;
                    // The tooltip is bound to the view's TabToolTip property rather than copied,
                    // so later changes on the view show up in the header.
                    if (mainView is PrideNix.DesktopApp.Core.Views.ITabView toolTipTabView)
                    {
                        Binding binding = new Binding("TabToolTip");
                        binding.Source = toolTipTabView;
                        header.SetBinding(Grid.ToolTipProperty, binding);
                    }

                    // The icon colour comes from the application resource AccentColorBrush; the
                    // cast throws if that resource is missing.
                    header.Children.Add(new PackIconMaterial() { Kind = icon, Foreground = (Brush)Application.Current.Resources["AccentColorBrush"], Width = 30, Height = 30, Margin = new Thickness(5), VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center });
                    tabItem.Header = header;
                    tabItem.Content = mainView;
                    MainTabControl.Items.Add(tabItem);
                }
            }
            if (MainTabControl.Items.Count > 0)
            {
                MainTabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds the side flyouts while leaving flyoutPrepareAction in place, since
        /// ShowPrepareAction works on that one directly. The items to remove are gathered first
        /// because removing them while enumerating Flyouts.Items would invalidate the loop.
        /// </summary>
        private void BuildMainFlyouts()
        {
            var flyoutViews = ApplicationController.Instance.GetViews("MainWindowFlyout", false);

            // Remove existing MainWindowFlyout's except the PrepareActionFlyout
            var flyoutsToRemove = new List<object>();
            foreach (var item in Flyouts.Items)
            {
                if (item != flyoutPrepareAction)
                {
                    flyoutsToRemove.Add(item);
                }
            }
            foreach (var item in flyoutsToRemove)
            {
                Flyouts.Items.Remove(item);
            }

            // Existing Flyouts
            foreach (var flyoutView in flyoutViews)
            {
                if (flyoutView is MahApps.Metro.Controls.Flyout)
                {
                    Flyouts.Items.Add(flyoutView);
                }
                else
                {
                    var flyout = new MahApps.Metro.Controls.Flyout();
                    flyout.Position = Position.Right;
                    // An unset WPF Width is NaN, so views without their own width get a 400-pixel
                    // flyout.
                    flyout.Width = !double.IsNaN(flyoutView.Width) ? flyoutView.Width : 400;
                    // The flyout is modal and unpinned, so under MahApps a click outside it closes
                    // it.
                    flyout.IsModal = true;
                    flyout.IsPinned = false;
                    // The Name is the ViewId that ShowFlyout, FlyoutIsOpen and the
                    // MainWindowFlyout screen names match against.
                    flyout.Name = ((IView)flyoutView).ViewId;
                    // FindResource throws if the key is not found; the null check only covers a
                    // resource that is not a DataTemplate.
                    var flyoutHeaderTemplate = this.FindResource("FlyoutHeaderTemplate") as DataTemplate;
                    if (flyoutHeaderTemplate != null)
                    {
                        flyout.HeaderTemplate = flyoutHeaderTemplate;
                    }

                    // For IFlyout views the header text is bound to FlyoutTitle, and the view
                    // picks the flyout's theme. Other views get no header text.
                    if (flyoutView is IFlyout)
                    {
                        Binding binding = new Binding("FlyoutTitle");
                        binding.Source = flyoutView;
                        flyout.SetBinding(Flyout.HeaderProperty, binding);
                        flyout.Theme = ((IFlyout)flyoutView).Theme;
                    }

                    flyout.Content = flyoutView;

                    Flyouts.Items.Add(flyout);
                }
            }
        }

        /// <summary>
        /// Subscribes to the controller's events before building the UI. When there is no
        /// connection, it then asks for a login in one of two ways.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.ApplicationEvent += Instance_ApplicationEvent;
            ApplicationController.Instance.ChangeScreen += ApplicationController_ChangeScreen;
            ApplicationController.Instance.OnlineStatus += Instance_OnlineStatus;
            ApplicationController.Instance.Login += Instance_Login;
            PreviewKeyUp += MainWindow_PreviewKeyUp;
            PreviewKeyDown += MainWindow_PreviewKeyDown;

            // Fills in the controller's machine name from the OS only when none is set yet, so a
            // configured value is kept.
            if (string.IsNullOrEmpty(ApplicationController.Instance.MachineName))
            {
                ApplicationController.Instance.MachineName = System.Environment.MachineName;
            }

            BuildMainTabs();
            BuildPrepareActionFlyoutTabs();
            BuildMainFlyouts();

            if (ApplicationController.Instance.ConnectionData == null)
            {
                // With neither a username nor a UId stored, the user must log in through the
                // dialog; otherwise the controller's own login is started with the stored identity
                // and is not awaited here.
                if (String.IsNullOrEmpty(ApplicationController.Instance.Username) && String.IsNullOrEmpty(ApplicationController.Instance.UId))
                {
                    LoginDialog();
                }
                else
                {
                    if (ApplicationController.Instance.ConnectionData?.Token?.AccessToken == null)
                    {
                        ApplicationController.Instance.LoginAsync();
                    }
                }
            }
        }

        /// <summary>
        /// After a login the set of views may differ, so all three areas are rebuilt with the same
        /// calls as at load time.
        /// </summary>
        private void Instance_Login(object sender, ApplicationLoginEventArgs args)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                BuildMainTabs();
                BuildPrepareActionFlyoutTabs();
                BuildMainFlyouts();
            });
        }

        private void Instance_OnlineStatus(object sender, bool online)
        {
            // Dispatcher.Invoke is used because Title belongs to the UI thread and the status
            // event's thread is not fixed here.
            Dispatcher.Invoke(() =>
            {
                if (online)
                {
                    // Removes the " (Offline)" suffix together with the space added before it.
                    Title = this.Title.Replace(" (Offline)", "");
                }
                else
                {
                    // The check keeps repeated offline events from adding the suffix twice.
                    if (Title.IndexOf("(Offline)") < 0)
                    {
                        Title = this.Title + " (Offline)";
                    }
                }
            });
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes every flyout, the prepare-action flyout included.
            if (e.Key == Key.Escape)
            {
                HideFlyout();
            }
        }

        private void MainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+M opens a new, non-modal appointment detail window on each key release.
            if (e.Key == Key.M && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var detailWindow = new PrideNix.DesktopApp.Views.AppointmentDetailWindow();
                detailWindow.Show();
            }
        }

        /// <summary>
        /// Opens the login dialog only when there is no access token. The window is brought forward
        /// first, and errors from the dialog are logged here rather than passed on to the event's
        /// raiser.
        /// </summary>
        [ApplicationEventFilter("ShowLogin")]
        private void Instance_ApplicationEvent(object sender, ApplicationEventArgs args)
        {
            if (ApplicationController.Instance.ConnectionData?.Token?.AccessToken == null)
            {
                TryRestoreWindow();
                try
                {
                    LoginDialog();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Replaces the whole title, so an " (Offline)" suffix added by the status handler is
        /// dropped until the next offline event.
        /// </summary>
        public void SetTitle(string title)
        {
            this.Title = title;
        }

        private void TryRestoreWindow()
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                // Brings the process to the front through the window's native handle.
                // WindowInteropHelper gives a zero handle if the window's source has not been
                // created yet.
                WindowUtils.BringProcessToFront(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            });
        }

        private void ApplicationController_ChangeScreen(object sender, ChangeScreenEventArgs args)
        {
            // The screen name has the form Area.Name. "MainTabControl.Abc" or "MainWindow.Abc"
            // selects tab Abc and closes the flyouts, and "MainWindowFlyout.Abc" opens flyout Abc.
            // Names with no dot or another area are ignored, and any part after the second is
            // unused.
            var screen = args.Screen;
            if (!string.IsNullOrEmpty(screen))
            {
                var parts = screen.Split('.');
                if (parts.Length > 1)
                {
                    if (string.Equals(parts[0], "MainWindow", StringComparison.InvariantCultureIgnoreCase) || string.Equals(parts[0], "MainTabControl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        TryRestoreWindow();
                        ShowTab(parts[1]);
                        // An empty name matches no named flyout, so this closes all of them and
                        // leaves the newly selected tab uncovered.
                        ShowFlyout("");
                    }
                    else if (string.Equals(parts[0], "MainWindowFlyout", StringComparison.InvariantCultureIgnoreCase))
                    {
                        TryRestoreWindow();
                        ShowFlyout(parts[1]);
                    }
                }
            }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings();
        }

        public void ShowWindow()
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                TryRestoreWindow();
            });
        }

        public void ShowSettings()
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                TryRestoreWindow();
                var win = new PrideNix.DesktopApp.Views.SettingsWindow();
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = this;
                // ShowDialog blocks until the settings window closes; with this window as Owner,
                // it is centred over it.
                win.ShowDialog();
            });
        }

        public void ShowFeedback()
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                TryRestoreWindow();
                var win = new PrideNix.DesktopApp.Views.FeedbackWindow();
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = this;
                win.ShowDialog();
            });
        }

        /// <summary>
        /// Hands the pending patient request and optional appointment id to every prepare-action
        /// tab whose content is an IPatientView. The views receive the Task itself, so they take
        /// the result when it completes.
        /// </summary>
        public void ShowPrepareAction(Task<ApiResponse<PatientDto>> patient, string appointmentId = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                TryRestoreWindow();
                flyoutPrepareAction.BringIntoView();
                flyoutPrepareAction.IsPinned = true;
                // IsOpen is toggled, so a second call while the flyout is open closes it.
                flyoutPrepareAction.IsOpen = !flyoutPrepareAction.IsOpen;

                foreach (var item in PrepareActionTabControl.Items)
                {
                    // Every item is cast to ContentControl; TabItems, wrapped or supplied
                    // directly, satisfy this.
                    var patientView = ((ContentControl)item).Content as IPatientView;
                    if (patientView != null)
                    {
                        patientView.SetPatient(patient, appointmentId);
                    }
                }

                flyoutPrepareAction.Header = "Prepare Action";

                // The flyout stays pinned for about 100 ms while it opens and is then unpinned,
                // after which an outside click closes it again. The same pattern is used in
                // ShowFlyout.
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        flyoutPrepareAction.IsPinned = false;
                    });
                });

            });
        }

        /// <summary>
        /// Returns the selected tab's Name, which is the ViewId for wrapped views, or null when the
        /// selection is not a TabItem.
        /// </summary>
        public string GetActiveTab()
        {
            if (MainTabControl.SelectedItem is TabItem tabItem)
            {
                return tabItem.Name;
            }
            return null;
        }
        /// <summary>
        /// Matching ignores case, and the first tab with that Name is chosen; an unknown name
        /// leaves the selection unchanged.
        /// </summary>
        public void ShowTab(string name)
        {
            foreach (var item in MainTabControl.Items)
            {
                if (item is TabItem tabItem)
                {
                    if (string.Equals(tabItem.Name, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        MainTabControl.SelectedItem = tabItem;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Opens at most the flyouts whose Name matches and closes all others, so only one named
        /// flyout is open at a time. flyoutPrepareAction is closed too unless its name is given.
        /// </summary>
        public void ShowFlyout(string name = "")
        {
            foreach (var item in Flyouts.Items)
            {
                var flyout = item as MahApps.Metro.Controls.Flyout;
                if (flyout != null)
                {
                    var show = string.Equals(flyout.Name, name, StringComparison.InvariantCultureIgnoreCase);
                    flyout.IsPinned = show;
                    flyout.IsOpen = show;
                    if (show)
                    {
                        Task.Run(async () =>
                        {
                            await Task.Delay(100);
                            ApplicationController.Instance.CheckAndInvoke(() =>
                            {
                                flyout.IsPinned = false;
                            });
                        });
                    }
                }
            }
        }

        public void HideFlyout()
        {
            foreach (var item in Flyouts.Items)
            {
                var flyout = item as MahApps.Metro.Controls.Flyout;
                if (flyout != null)
                {
                    flyout.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Reports IsVisible rather than IsOpen for the first flyout with that name, and returns
        /// false when no flyout has that name.
        /// </summary>
        public bool FlyoutIsOpen(string name)
        {
            foreach (var item in Flyouts.Items)
            {
                var flyout = item as MahApps.Metro.Controls.Flyout;
                if (flyout != null && string.Equals(flyout.Name, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return flyout.IsVisible;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any flyout, the prepare-action one included, is visible.
        /// </summary>
        public bool FlyoutIsOpen()
        {
            foreach (var item in Flyouts.Items)
            {
                var flyout = item as MahApps.Metro.Controls.Flyout;
                if (flyout != null && flyout.IsVisible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Explicit interface members that pass straight through to the Window properties, so code
        /// holding an IMainWindow can change taskbar visibility and window state.
        /// </summary>
        bool IMainWindow.ShowInTaskbar { get => base.ShowInTaskbar; set => base.ShowInTaskbar = value; }
        WindowState IMainWindow.WindowState { get => base.WindowState; set => base.WindowState = value; }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive, so the close button only minimizes;
            // OnStateChanged then decides about the taskbar entry.
            WindowState = WindowState.Minimized;
            e.Cancel = true;
            base.OnClosing(e);
        }
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // With EnableMinimizeToTray on, a minimized window leaves the taskbar; every other
            // state puts it back.
            if (this.WindowState == System.Windows.WindowState.Minimized && ApplicationController.Instance.EnableMinimizeToTray)
            {
                this.ShowInTaskbar = false;
            }
            else
            {
                this.ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// Returns false at once while another login is running, so only one login dialog is
        /// shown at a time and the calling thread, the dispatcher's included, is never held.
        /// </summary>
        public bool LoginDialog()
        {
            lock (loginLock)
            {
                if (loginInProgress)
                    return false;
                loginInProgress = true;
            }
            try
            {
                // Returns true at once when a session already exists, so a request made after a
                // successful login does not open a second dialog.
                if (ApplicationController.Instance.ConnectionData != null)
                    return true;

                // Starting at NotOk makes the loop body run at least once.
                Views.LoginStackWindow.LoginResultEnum loginResult = Views.LoginStackWindow.LoginResultEnum.NotOk;
                // Keeps showing a fresh login window for as long as it reports NotOk. Only Ok or
                // Canceled leaves the loop.
                while (loginResult == Views.LoginStackWindow.LoginResultEnum.NotOk)
                {
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        var login = new Views.LoginStackWindow();
                        loginResult = login.ShowLoginDialog();
                    });
                }
                // Cancelling the login shuts the whole application down, and the method still
                // returns false.
                if (loginResult == Views.LoginStackWindow.LoginResultEnum.Canceled)
                {
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        Application.Current.Shutdown();
                    });
                }
                // True only for a successful dialog.
                return loginResult == Views.LoginStackWindow.LoginResultEnum.Ok;
            }
            finally
            {
                // Cleared in finally so a thrown dialog or an early return never leaves later
                // requests refused forever.
                loginInProgress = false;
            }
        }

        private void PrepareActionTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
