/*
 * Provides a settings-window tab for the reviews plugin, placed there by the ApplicationView
 * attribute and described to the host through the ITabView members. Its nested Vm is the
 * DataContext and keeps no copy of the settings: every getter and setter fetches the plugin's
 * PluginSettings from ApplicationController again. Changing Active writes the new value to those
 * settings, raises the change, then asks the enclosing settings window to offer a restart. The
 * plugin version and the notification settings are read-only and raise no change events.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Controls
{
    /// <summary>
    /// Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "SettingsWindow")]
    public partial class PluginSettingsControl : UserControl,ITabView, INotifyPropertyChanged, IPluginSettingView
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon => PackIconMaterialKind.ReceiptTextOutline;

        public string ViewId => "ReviewsPluginSettings";

        public string TabToolTip => "Client Reviews Plugin Settings";

        public int PreferedPosition => 2;

        public Vm ViewModel { get; set; }

        public PluginSettingsControl()
        {
            InitializeComponent();
            ViewModel = new Vm(this);
            this.DataContext = ViewModel;
            this.Loaded += PluginSettingsControl_Loaded;
        }

        /// <summary>
        /// Searches up the visual tree for the SettingsWindow that hosts this tab; it works only
        /// while the control sits inside such a window, because the result is used without a null
        /// check.
        /// </summary>
        private void AskForRestart()
        {
            TreeHelper.TryFindParent<DesktopApp.Views.SettingsWindow>(this).AskForRestart(null);
        }

        private void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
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
                    return Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();
                }
            }

            /// <summary>
            /// Looked up anew on each call, so changes made elsewhere to the plugin's settings show
            /// on the next read.
            /// </summary>
            private PluginSettings GetSettings()
            {
                return ApplicationController.Instance.GetPlugin<ReviewsPlugin>().Settings;
            }

            public bool Active
            {
                get
                {
                    return GetSettings().Active;
                }
                set
                {
                    // Writes and prompts only on a real change, so binding the same value again
                    // neither raises PropertyChanged nor asks for a restart.
                    if (GetSettings().Active != value)
                    {
                        GetSettings().Active = value;
                        OnPropertyChanged("Active");
                        control.AskForRestart();
                    }
                }
            }

            public  IEnumerable<NotificationSettings> NotificationSettings
            {
                get
                {
                    return GetSettings().GetNotificationSettings();
                }
                
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
