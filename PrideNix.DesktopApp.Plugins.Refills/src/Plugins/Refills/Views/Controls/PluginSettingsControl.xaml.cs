/*
 * Provides the refills plugin's page in the settings window. Its view model exposes the plugin
 * version, the plugin's Active flag and its notification settings. Nothing is cached: each
 * property reads through GetSettings to the RefillsPlugin instance held by the application
 * controller. Changing Active writes straight to those settings, raises PropertyChanged, and then
 * asks the enclosing settings window to prompt for a restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.IconPacks;

using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.Controls;
using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Views;


namespace PrideNix.DesktopApp.Plugins.Refills.Views.Controls
{
    /// <summary>
    /// Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "SettingsWindow")]
    public partial class PluginSettingsControl : UserControl, ITabView, INotifyPropertyChanged, IPluginSettingView
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #region ITabView

        public PackIconMaterialKind Icon { get { return PackIconMaterialKind.Pill; } }

        public string ViewId { get { return "RefillsPluginSettings"; } }

        public string TabToolTip { get { return "Refills Plugin Settings"; } }

        #endregion


        #region IOrderedView

        public int PreferedPosition { get { return 2; } }

        #endregion

        public Vm ViewModel { get; set; }

        public PluginSettingsControl()
        {
            this.InitializeComponent();

            this.ViewModel = new Vm(this);
            this.DataContext = this.ViewModel;

            this.Loaded += PluginSettingsControl_Loaded;
        }

        /// <summary>
        /// Walks up the element tree from this control to the SettingsWindow that hosts it and asks
        /// that window to prompt for a restart, passing null.
        /// </summary>
        private void AskForRestart()
        {
            var settingsWindow = this.TryFindParent<SettingsWindow>();
            settingsWindow.AskForRestart(null);
        }

        private void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        public class Vm : INotifyPropertyChanged
        {
            private PluginSettingsControl control;

            public string PluginVersion
            {
                // Read from the version of the assembly that contains this control, which is the
                // plugin's own assembly rather than the host's.
                get { return Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString(); }
            }

            public Vm(PluginSettingsControl control)
            {
                this.control = control;
            }

            /// <summary>
            /// Resolves the settings on every call, so each read or write goes to whatever settings
            /// object the registered RefillsPlugin holds at that moment.
            /// </summary>
            private Core.Plugins.PluginSettings GetSettings()
            {
                return ApplicationController.Instance.GetPlugin<RefillsPlugin>().Settings;
            }

            #region Internal

            public bool Active
            {
                get {return GetSettings().Active; }
                set
                {
                    // Because of this equality check, assigning the current value again raises no
                    // notification and no restart prompt. Only a real toggle does both, and only
                    // after the new value is stored.
                    if (GetSettings().Active != value)
                    {
                        GetSettings().Active = value;
                        OnPropertyChanged();
                        control.AskForRestart();
                    }

                }
            }
            /// <summary>
            /// Computed on each get and never raised through PropertyChanged, so bindings see new
            /// entries only when they read the property again.
            /// </summary>
            public IEnumerable<NotificationSettings> NotificationSettings { get { return GetSettings().GetNotificationSettings(); } }


            #endregion

            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string name=null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

        }
    }
}
