/*
 * A chat plugin settings page that the settings window hosts. Its Vm reads and writes the plugin's
 * Settings directly, and changing Active asks the hosting SettingsWindow for a restart. The
 * availability button fetches the general preferences from the provider API and opens
 * ChatPreferencesWindow modally on the plugin's own Availability object. After the dialog closes,
 * the page saves that availability under this machine's name and, when preferences were loaded,
 * sends them back and mirrors the notification level into the plugin settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Plugins.Notifications;


using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using System.Reflection;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Models;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using PrideNix.DesktopApp.Plugins.Chat;
using PrideNix.DesktopApp.Plugins.Chat.Api;
using PrideNix.DesktopApp.Plugins.Chat.Models;
using PrideNix.DesktopApp.Plugins.Chat.Views;


namespace PrideNix.DesktopApp.Plugins.Chat.Views
{
    /// <summary>
    /// Interaction logic for PluginSettingsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "SettingsWindow")]
    public partial class PluginSettingsControl : UserControl, ITabView, INotifyPropertyChanged, IPluginSettingView
    {
        #region Constructors

        public event PropertyChangedEventHandler PropertyChanged;


        protected void OnPropertyChanged([CallerMemberName]string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PluginSettingsControl()
        {
            InitializeComponent();

            // Vm keeps a reference to this control so its Active setter can reach AskForRestart.
            ViewModel = new Vm(this);
            this.DataContext = ViewModel;

            this.Loaded += PluginSettingsControl_Loaded;
        }

        #endregion

        #region Properties Accessors

        public Vm ViewModel { get; set; }
        #endregion

        #region Methods

        private void AskForRestart()
        {
            // TryFindParent walks up the visual tree. If the control is not inside a
            // SettingsWindow, parent is null and the next line throws.
            PrideNix.DesktopApp.Views.SettingsWindow parent = MahApps.Metro.Controls.TreeHelper.TryFindParent<PrideNix.DesktopApp.Views.SettingsWindow>(this);
            parent.AskForRestart(null);
        }

        #endregion

        private void PluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The window is shown modally; after it closes, the chat availability is saved, and the
        /// general preferences are sent and the local ShowTextMessages copy updated only if they
        /// were loaded.
        /// </summary>
        private async void btnAvailability_Click(object sender, RoutedEventArgs e)
        {
            ChatPreferencesWindow win = new ChatPreferencesWindow();
            GeneralPreferences preferences = null;

            // GetApi may return null, and preferences then stay null exactly as they do when the
            // request fails.
            AmProviderServicesApi providerApi = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
            if (providerApi != null)
            {
                var res = await providerApi.GetGeneralPreferences();
                // If the request fails, preferences stay null, the window shows Always and
                // nothing is sent back.
                if (res.Ok)
                {
                    preferences = res.Data;
                }
            }
            ChatPlugin chatPlugin = ApplicationController.Instance.GetPlugin<ChatPlugin>();
            // Without the chat plugin, no window is shown and nothing is saved.
            if (chatPlugin != null)
            {
                win.SetChatPreferences(chatPlugin.Settings.Availability, preferences);
                // The owner is the window that contains this control, so CenterOwner places the
                // dialog over it.
                win.Owner = MahApps.Metro.Controls.TreeHelper.TryFindParent<Window>(this);
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the window closes, so the saves below see the final
                // edits.
                win.ShowDialog();
                // This saves the stored Availability; edits reach it only because the window
                // received that same instance.
                await SaveAvailabilitySettings(chatPlugin.Settings.Availability);
                if (preferences != null)
                {
                    // providerApi cannot be null here, because preferences is assigned only inside
                    // the providerApi check above.
                    await providerApi.PutGeneralPreferences(preferences);
                    // Falling back to Always matches the value the dialog shows when
                    // notificationSettings is missing.
                    chatPlugin.Settings.ShowTextMessages = preferences?.notificationSettings?.showTextMessageNotifications ?? ChatAvailabilityType.Always;
                }
            }
        }

        #region Save
        /// <summary>
        /// Looks up the API again and skips the save when it is not registered.
        /// </summary>
        private async Task SaveAvailabilitySettings(ChatPreferences pref)
        {
            AmProviderServicesApi providerApi = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
            if (providerApi != null)
            {
                // Chat preferences are saved per machine, keyed by its name.
                string agent = ApplicationController.Instance.MachineName;
                // The call result is not inspected, so the caller continues whether or not the
                // server accepted the preferences.
                await providerApi.PutChatPreferences(agent, pref);
            }
        }

        #endregion

        #region IView Implementation

        public MahApps.Metro.IconPacks.PackIconMaterialKind Icon
        {
            get { return MahApps.Metro.IconPacks.PackIconMaterialKind.Chat; }
        }

        public string ViewId
        {
            get { return "ChatPluginSettings"; }
        }

        #endregion

        #region ITabView Implementation

        public string TabToolTip
        {
            get { return "Chat Plugin Settings"; }
        }

        #endregion

        public int PreferedPosition => 3;

        /// <summary>
        /// Holds no settings of its own, only the owning control, and every property reads the
        /// plugin at the moment it is accessed.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            #region Attributes
            private PluginSettingsControl control;
            #endregion

            #region Constructors
            public Vm(PluginSettingsControl control)
            {
                this.control = control;
            }
            #endregion

            #region Properties Accessors

            /// <summary>
            /// Version of the assembly that contains this control, read on each get.
            /// </summary>
            public string PluginVersion
            {
                get
                {
                    return Assembly.GetAssembly(typeof(PluginSettingsControl)).GetName().Version.ToString();
                }
            }

            public bool Active
            {
                get
                {
                    return ApplicationController.Instance.GetPlugin<ChatPlugin>().Settings.Active;
                }
                // Writes through to the plugin settings only when the value really changes, so a
                // binding that sets the same value again raises no event and no restart prompt.
                set
                {
                    if (ApplicationController.Instance.GetPlugin<ChatPlugin>().Settings.Active != value)
                    {
                        ApplicationController.Instance.GetPlugin<ChatPlugin>().Settings.Active = value;
                        OnPropertyChanged();
                        // A change to Active takes effect only after a restart, so the settings
                        // window asks for one.
                        control.AskForRestart();
                    }
                }
            }


            /// <summary>
            /// Fetched from the plugin on every read, so the list reflects the settings when the
            /// binding reads it.
            /// </summary>
            public IEnumerable<NotificationSettings> NotificationSettings
            {
                get
                {
                    return ApplicationController.Instance.GetPlugin<ChatPlugin>().Settings.GetNotificationSettings();
                }
            }


            #endregion

            #region INotifyPropertyChanged interface

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName]string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
            #endregion
        }

    }
}
