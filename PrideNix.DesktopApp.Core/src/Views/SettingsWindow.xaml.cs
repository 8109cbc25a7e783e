/*
 * Fills a settings window with tabs built from the views the application controller returns for
 * "SettingsWindow", saves plugin settings on every close, and offers to restart the application.
 * Every restart path does the same three things: it releases the app's mutex when the application
 * implements IDesktopApp, starts a new process from the resource assembly's location, and shuts
 * down the current application. Outside code sets NeedsRestart. Closing while it is true cancels
 * the close and asks the user whether to restart.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : MetroWindow
    {
        /// <summary>
        /// Only SettingsWindow_Closing reads this flag, and it clears the flag after asking once.
        /// </summary>
        public bool NeedsRestart { get; set; }

        public SettingsWindow()
        {
            InitializeComponent();
            Loaded += SettingsWindow_Loaded;
            Closing += SettingsWindow_Closing;
            PreviewKeyDown += SettingsWindow_PreviewKeyDown;

            NeedsRestart = false;
        }

        private void SettingsWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void SettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved before the restart check, so they persist even when the close is
            // cancelled or the user declines the restart.
            PluginSettingsStore.Instance.Save();

            //If changes effect that the application needs a restart, ask the user for restarting the app
            if (NeedsRestart)
            {
                var message = "Changes where made that require the application to be restarted. Do you want to restart the application now?";
                // AskForRestart is not awaited. The close is cancelled here and the dialog then
                // runs on the still-open window. If the user answers No, NeedsRestart is already
                // false, so the next close proceeds normally.
                AskForRestart(message);
                e.Cancel = true;
                NeedsRestart = false;
            }
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BuildSettingsTabs();
        }

        /// <summary>
        /// With showRestartDialog true, the restart happens only if the dialog returns Affirmative,
        /// and any other result returns without restarting. With false, the restart happens
        /// immediately.
        /// </summary>
        public async Task ForceRestart(bool showRestartDialog)
        {
            if (showRestartDialog)
            {
                //was button clicked?
                if (await this.ShowMessageAsync("Application Restart", "The Application will need to restart now.", MessageDialogStyle.Affirmative, new MetroDialogSettings() {AffirmativeButtonText = "Ok", ColorScheme = MetroDialogColorScheme.Accented}) == MessageDialogResult.Affirmative)
                {
                    (Application.Current as IDesktopApp)?.ReleaseMutex();

                    // The mutex is released before the new process starts, so the new instance
                    // does not find it still held by this one.
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
                return;
            }
            (Application.Current as IDesktopApp)?.ReleaseMutex();

            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns true only for the Yes button. No, or any other dialog result, gives false.
        /// </summary>
        public async Task<bool> MakeQuestionToUser(string title, string question)
        {
            return await this.ShowMessageAsync(title, question, MessageDialogStyle.AffirmativeAndNegative,
                       new MetroDialogSettings()
                       {
                           AffirmativeButtonText = "Yes",
                           NegativeButtonText = "No",
                           ColorScheme = MetroDialogColorScheme.Accented
                       }) == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// A null message falls back to the generic text. Returns true after the restart has been
        /// started and shutdown requested, and false otherwise.
        /// </summary>
        public async Task<bool> AskForRestart(string message = null)
        {
            //was button clicked?
            if (await this.ShowMessageAsync("Application Restart",
                  message ?? "Changing this setting will require the application to be restarted. Do you want to restart the application now?", MessageDialogStyle.AffirmativeAndNegative,
                  new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No", ColorScheme = MetroDialogColorScheme.Accented }) == MessageDialogResult.Affirmative)
            {
                (Application.Current as IDesktopApp)?.ReleaseMutex();

                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
                return true;
            }

            return false;
        }

        private void BuildSettingsTabs()
        {
            // Each returned item is cast to ContentControl. Views that are already TabItems are
            // added as they are. Any other view is wrapped in a new 50-wide tab and cast to IView
            // for its ViewId, so such a view must implement IView or the cast throws.
            foreach (ContentControl view in ApplicationController.Instance.GetViews("SettingsWindow", true))
            {
                if (view is TabItem)
                    SettingsTabControl.Items.Add(view); //tab items are used individual made by the view
                else
                {
                    var tab = new TabItem { Background = Brushes.White, Width = 50, Name = ((IView)view).ViewId };
                    // HelpCircle is the icon when the view does not implement ITabView to supply
                    // its own.
                    var kind = PackIconMaterialKind.HelpCircle;
                    if (view is ITabView)
                        kind = (view as ITabView).Icon;
                    tab.Header = new PackIconMaterial { Foreground = (Brush)Application.Current.Resources["AccentColorBrush"], Width = 25, Height = 25, Kind = kind, VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, Margin = new Thickness(5) };
                    tab.Content = view;
                    SettingsTabControl.Items.Add(tab);
                }
            }
            // Selecting index 0 is guarded because an empty tab list has no valid index.
            if (SettingsTabControl.Items.Count > 0)
                SettingsTabControl.SelectedIndex = 0;
        }
    }
}
