/*
 * Settings page for the appointment confirmations plugin, marked for the settings window, which
 * exposes its tab icon, id, tooltip and position as fixed values. The constructor builds a nested
 * view model that holds a reference back to the control and makes it the DataContext, so XAML
 * bindings read Vm's properties rather than the control's. Vm reads and writes the plugin's
 * Settings through ApplicationController on every access instead of caching them. Changing Active
 * asks the hosting window to offer a restart.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using MahApps.Metro.Controls;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Controls
{
	/// <summary>
	/// Interaction logic for PluginSettingsControl.xaml
	/// </summary>
    [ApplicationView(UILocation = "SettingsWindow")]
	public partial class PluginSettingsControl : UserControl, Core.Views.ITabView, Core.Views.IPluginSettingView, INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon
        {
            get
            {
                return PackIconMaterialKind.BellRing;
            }
        }

        public string ViewId
        {
            get
            {
                return "AppointmentConfirmationsPluginSettings";
            }
        }

        
        public Vm ViewModel { get; set; }

        public string TabToolTip
        {
            get
            {
                return "Confirmation Plugin Settings";
            }
        }

        public int PreferedPosition
        {
            get
            {
                return 1;
            }
        }
        public PluginSettingsControl()
		{
			InitializeComponent();
            ViewModel = new Vm(this);
            this.DataContext = ViewModel;

            this.Loaded += PluginSettingsControl_Loaded;
		}

        /// <summary>
        /// Walks up from this control to the SettingsWindow that hosts it and lets that window
        /// prompt for a restart.
        /// </summary>
        private void AskForRestart()
        {
            
            MahApps.Metro.Controls.TreeHelper.TryFindParent<DesktopApp.Views.SettingsWindow>(this).AskForRestart();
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
                    // Reads the version of the assembly that contains this control on each get, so
                    // it shows the plugin assembly's version rather than the application's.
                    return Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();
                }
            }

            public bool Active
            {
                get
                {
                    return ApplicationController.Instance.GetPlugin<AppointmentConfirmationsPlugin>().Settings.Active;
                }
                set
                {
                    // The comparison turns a write of the current value into a no-op, so
                    // re-binding the same value neither raises a change nor triggers the restart
                    // prompt.
                    if (ApplicationController.Instance.GetPlugin<AppointmentConfirmationsPlugin>().Settings.Active != value)
                    {
                        ApplicationController.Instance.GetPlugin<AppointmentConfirmationsPlugin>().Settings.Active = value;
                        OnPropertyChanged("Active");

                        // The restart prompt comes only after the setting is stored and the change
                        // is announced.
                        control.AskForRestart();
                    }
                }
            }

            

            /// <summary>
            /// A fresh sequence is fetched from the plugin settings on each get, and no change
            /// notification is ever raised for it.
            /// </summary>
            public IEnumerable<NotificationSettings> NotificationSettings
            {
                get
                {
                    return ApplicationController.Instance.GetPlugin<AppointmentConfirmationsPlugin>().Settings.GetNotificationSettings();
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }


        }
	}
}
