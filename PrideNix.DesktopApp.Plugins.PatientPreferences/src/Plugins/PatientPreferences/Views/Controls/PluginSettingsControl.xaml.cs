/*
 * Provides the plugin's tab in the settings window, with fixed tab metadata and a nested view
 * model set as its DataContext. The view model does not store the settings object. It resolves the
 * plugin's PluginSettings through the application controller on every property access. When the
 * Active flag really changes, it raises a change notification and calls back into this control,
 * which asks the enclosing SettingsWindow for a restart.
 */
using PrideNix.DesktopApp.Plugins.PatientPreferences;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static PrideNix.DesktopApp.Plugins.PatientPreferences.Views.Controls.PluginSettingsControl;
using System.Runtime.CompilerServices;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.IconPacks;
using MahApps.Metro.Controls;
namespace PrideNix.DesktopApp.Plugins.PatientPreferences.Views.Controls
{
    /// <summary>
    /// Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    [ApplicationView( UILocation = "SettingsWindow" )]
    public partial class PluginSettingsControl : UserControl, ITabView, INotifyPropertyChanged, IPluginSettingView
    {


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.AccountEdit; }
        }

        public String ViewId
        {
            get
            {
                return "PatientPreferencesPluginSettings";
            }
        }

        public String TabToolTip
        {
            get
            {
                return "Patient Preferences Plugin Settings";
            }
        }

        public int PreferedPosition
        {
            get
            {
                return 2;
            }
        }

        public class Vm : INotifyPropertyChanged
        {
            public Vm(PluginSettingsControl control)
            {
                this.control = control;
            }
            PluginSettingsControl control;

            public string PluginVersion
            {
                get
                {
                    // Reports the version of the assembly that contains this control, so it is the
                    // plugin's version, not the host application's.
                    return System.Reflection.Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();
                }
            }

            private PluginSettings GetSettings()
            {
                // Resolves the plugin each time, so every property works on the settings object
                // currently held by the plugin instance.
                return ApplicationController.Instance.GetPlugin<PatientPreferencesPlugin>().Settings;
            }

            public bool Active
            {
                get
                {
                    return GetSettings().Active;
                }
                set
                {
                    // Comparing first avoids redundant writes, notifications and restart prompts
                    // when a binding pushes back the value it already has.
                    if ( GetSettings().Active != value )
                    {
                        GetSettings().Active = value;
                        OnPropertyChanged( "Active" );
                        // Reaches the owning control through the back reference set in the
                        // constructor; the control must be inside a SettingsWindow at that moment.
                        control.AskForRestart();
                    }
                }
            }

            public IEnumerable<NotificationSettings> NotificationSettings
            {
                get
                {
                    // Returns every notification entry registered on the plugin's settings,
                    // including the one the plugin adds in its constructor.
                    return GetSettings().GetNotificationSettings();
                }
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged( [CallerMemberName] string name = null )
            {
                if ( PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( name ) );
                }
            }

            #endregion
        }

        public PluginSettingsControl.Vm ViewModel { get; set; }

        public PluginSettingsControl()
        {
            this.InitializeComponent();
            // The view model receives this control so that a change to Active can call the private
            // AskForRestart.
            this.ViewModel = new PluginSettingsControl.Vm(this);
            this.DataContext = ViewModel;

            this.Loaded += PluginSettingsControl_Loaded;
        }

        private void AskForRestart()
        {
            // Walks up from this control to the hosting settings window, whose own AskForRestart
            // does the prompting.
            var win = this.TryFindParent<SettingsWindow>();
            win.AskForRestart();
        }

        void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
