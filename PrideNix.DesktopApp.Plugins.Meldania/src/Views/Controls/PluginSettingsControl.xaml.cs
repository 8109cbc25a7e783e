/*
 * Provides the Meldania tab in the host's settings window, where the user can switch the plugin on
 * or off and see its version and notification settings. The control supplies the tab metadata and
 * binds its view to a nested Vm object. Vm looks up the plugin's settings through
 * ApplicationController on every property access instead of keeping a copy. Changing Active writes
 * the setting, raises PropertyChanged and asks the enclosing SettingsWindow to prompt for a
 * restart.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace PrideNix.DesktopApp.Plugins.Meldania.Views.Controls
{
    /// <summary>
    ///     Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = UILocation.SettingsWindow)]
    public partial class PluginSettingsControl : ITabView, IPluginSettingView
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon => PackIconMaterialKind.Translate;
        public string ViewId => "MeldaniaPluginSettings";
        public string TabToolTip => "Meldania Plugin Settings";
        public int PreferedPosition => 2;

        public Vm ViewModel { get; set; }

        public PluginSettingsControl ()
        {
            InitializeComponent();
            // Vm keeps a reference back to this control so that a change to Active can reach
            // AskForRestart.
            ViewModel = new Vm(this);
            // Bindings in the XAML resolve against Vm, not against the control itself.
            DataContext = ViewModel;           
            Loaded += PluginSettingsControl_Loaded;
        }

        private void AskForRestart()
        {
            // Walks up the element tree to the hosting SettingsWindow, which owns the restart
            // prompt.
            this.TryFindParent<SettingsWindow>().AskForRestart();
        }

        private void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        public class Vm : INotifyPropertyChanged
        {
            private PluginSettingsControl control;

            public Vm(PluginSettingsControl control)
            {
                this.control = control;
            }

            /// <summary>
            /// Taken from the assembly that contains this control, so it reports the plugin's own
            /// version rather than the host's.
            /// </summary>
            public string PluginVersion => global::System.Reflection.Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();

            private PluginSettings GetSettings()
            {
                return ApplicationController.Instance.GetPlugin<MeldaniaPlugin>().Settings;
            }

            public bool Active
            {
                get => GetSettings().Active;
                set
                {
                    // Comparing first means a binding that writes back the same value neither
                    // rewrites the setting nor triggers a restart prompt.
                    if (GetSettings().Active != value)
                    {
                        GetSettings().Active = value;
                        OnPropertyChanged(nameof(Active));
                        control.AskForRestart();
                    }
                }
            }

            /// <summary>
            /// Lists every notification setting registered by the plugin, including the one added
            /// in MeldaniaPlugin's constructor.
            /// </summary>
            public IEnumerable<NotificationSettings> NotificationSettings => GetSettings().GetNotificationSettings();

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
