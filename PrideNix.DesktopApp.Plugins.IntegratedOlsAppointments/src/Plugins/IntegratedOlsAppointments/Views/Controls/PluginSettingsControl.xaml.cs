/*
 * Settings tab for the plugin, shown in the settings window and described by its ITabView and
 * IOrderedView members. The nested Vm reads and writes the plugin's settings object through the
 * application controller on every access and keeps no copy. It exposes the assembly version, the
 * Active switch and the notification settings. Changing Active asks the enclosing SettingsWindow
 * to prompt for a restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Views;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;

namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Views.Controls
{
    /// <summary>
    /// Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    /// 
    [ApplicationView(UILocation = "SettingsWindow")]
    public partial class PluginSettingsControl : UserControl,  ITabView, IView, IOrderedView, INotifyPropertyChanged, IPluginSettingView
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #region Implementation of ITabView

        public PackIconMaterialKind Icon { get { return PackIconMaterialKind.ImageSearch; } }
        public string ViewId { get { return "IntegratedOlsAppointmentsPluginSettings"; } }
        public string TabToolTip { get { return "Integrated OLS Appointments Plugin Settings"; } }

        #endregion


        #region Implementation of IOrderedView

        /// <summary>
        /// Fixed position value used by IOrderedView for ordering this tab.
        /// </summary>
        public int PreferedPosition { get { return 2; } }
        #endregion

        public Vm ViewModel { get; set; }
        public PluginSettingsControl()
        {
            InitializeComponent();
            ViewModel = new Vm(this);
            DataContext = ViewModel;
            Loaded += PluginSettingsControl_Loaded;
        }

        void AskForRestart()
        {
            // Walks up the visual tree to the hosting SettingsWindow and lets it ask the user
            // about a restart.
            var parent = this.TryFindParent<SettingsWindow>();
            parent.AskForRestart(null);
        }

        void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }



        public class Vm : INotifyPropertyChanged
        {

            PluginSettingsControl control;
            public Vm(PluginSettingsControl control)
            {
                this.control = control;
            }
            public string PluginVersion
            {
                get
                {
                    // Reports the version of the assembly containing this control.
                    return Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();
                }
            }


            /// <summary>
            /// Fetches the settings from the registered plugin each time, so every read and write
            /// goes to the plugin's current settings object.
            /// </summary>
            private PluginSettings GetSettings()
            {
                return ApplicationController.Instance.GetPlugin<IntegratedOlsAppointmentsPlugin>().Settings;
            }
            public bool Active
            {
                get { return GetSettings().Active; }
                set
                {
                    // Setting the same value does nothing. Only a real change stores the value,
                    // notifies bindings and triggers the restart prompt.
                    if (GetSettings().Active != value)
                    {
                        GetSettings().Active = value;
                        OnPropertyChanged("Active");
                        control.AskForRestart();
                    }
                }
            }

            public IEnumerable<NotificationSettings> NotificationSettings
            {
                get
                {
                    return GetSettings().GetNotificationSettings();
                }
            }

            #region Implementation of INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string name = null)
            {
                var handler = PropertyChanged;
                if (handler != null)
                { handler(this, new PropertyChangedEventArgs(name)); }
            }
            #endregion
        }
    }
}
