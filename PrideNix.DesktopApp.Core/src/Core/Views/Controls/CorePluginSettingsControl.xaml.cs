/*
 * Settings tab that shows connection details and edits core application options. Its nested view
 * model does not hold its own copies: each editable property reads from and writes straight to the
 * ApplicationController singleton, so a change takes effect as soon as the binding pushes it. The
 * connection data is taken from the controller when the control loads. The account-change button
 * asks for confirmation in the enclosing settings window, then logs out and makes that window
 * force a restart.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Core.Views.Controls
{
    /// <summary>
    /// Interaction logic for CorePluginSettingsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "SettingsWindow")]
    public partial class CorePluginSettingsControl : UserControl, ITabView, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon => PackIconMaterialKind.Settings;

        public string ViewId => "CorePluginSettings";

        public string TabToolTip => "Core Settings";

        public int PreferedPosition => 0;

        public CorePluginSettingsControl.Vm ViewModel { get; set; }

        public CorePluginSettingsControl()
        {
            InitializeComponent();
            this.ViewModel = new CorePluginSettingsControl.Vm();
            // XAML bindings resolve against the view model, not against the control's own
            // properties.
            this.DataContext = this.ViewModel;
            this.Loaded += CorePluginSettingsControl_Loaded;
        }

        private void CorePluginSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting this raises change notifications for ConnectionData and AMUserName, so both
            // refresh once the control is shown.
            ViewModel.ConnectionData = ApplicationController.Instance.ConnectionData;
        }

        /// <summary>
        /// async void because this is an event handler; if the control is not hosted inside a
        /// SettingsWindow, the click does nothing.
        /// </summary>
        private async void btnChangePrideNixAccount_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow parentWindow = TreeHelper.TryFindParent<SettingsWindow>(this);
            if (parentWindow != null)
            {
                // ask user, are you sure....
                var result = await parentWindow.MakeQuestionToUser("Application Restart", $"This will require the application to be restarted. Do you want to restart the application now?");
                // The logout keeps the application open and does not prompt for a new login,
                // leaving the restart to ForceRestart, whose own dialog is suppressed because the
                // user has already confirmed.
                if (result)
                {
                    // try to logout
                    ApplicationController.Instance.Logout(relogin: false, closeApp: false);

                    // and close settings window to  force application to restart
                    parentWindow.ForceRestart(showRestartDialog: false);
                }
            }
        }

        /// <summary>
        /// Settings Vm
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private ConnectionData connectionData;

            /// <summary>
            /// Version of the entry assembly, recomputed on every read.
            /// </summary>
            public string AppVersion => Assembly.GetEntryAssembly().GetName().Version.ToString();

            public ConnectionData ConnectionData
            {
                get
                {
                    return this.connectionData;
                }
                set
                {
                    this.connectionData = value;
                    OnPropertyChanged(nameof(ConnectionData));
                    // AMUserName reads the controller's Username rather than this field, but it is
                    // re-raised here so its binding re-reads the name after connection data
                    // arrives.
                    OnPropertyChanged(nameof(AMUserName));
                }
            }

            /// <summary>
            /// Read-only and computed on each get; no change notification is ever raised for it.
            /// </summary>
            public string RemoteServer => ApplicationController.Instance.GetServerHostName();

            public string MachineName
            {
                get
                {
                    return ApplicationController.Instance.MachineName;
                }
                set
                {
                    // The value is stored in the controller. The notification is raised after
                    // every set, even when the value is unchanged.
                    ApplicationController.Instance.MachineName = value;
                    OnPropertyChanged(nameof(MachineName));
                }
            }

            public bool EnableMinimizeToTray
            {
                get
                {
                    return ApplicationController.Instance.EnableMinimizeToTray;
                }
                set
                {
                    ApplicationController.Instance.EnableMinimizeToTray = value;
                    OnPropertyChanged(nameof(EnableMinimizeToTray));
                }
            }

            public bool EnableTrace
            {
                get
                {
                    return ApplicationController.Instance.EnableTrace;
                }
                set
                {
                    ApplicationController.Instance.EnableTrace = value;
                    OnPropertyChanged(nameof(EnableTrace));
                }
            }

            public int NotificationDuration
            {
                get
                {
                    return ApplicationController.Instance.NotificationDuration;
                }
                set
                {
                    ApplicationController.Instance.NotificationDuration = value;
                    OnPropertyChanged(nameof(NotificationDuration));
                }
            }


            /// <summary>
            /// Sentinel entry with a null Id that stands for "All" at the top of the office list.
            /// </summary>
            private Office allDisplay = new Office() { Id = null, Name = "All"};

            public List<Office> Offices
            {
                get
                {
                    // A new list is built on each read with the sentinel first, so positions are
                    // shifted by one from the controller's list; for example, offices [A, B]
                    // become [All, A, B].
                    List <Office> ret = new List<Office>() { allDisplay };
                    ret.AddRange(ApplicationController.Instance?.ConnectionData?.Offices);
                    return ret;
                }
            }

            public bool IsOfficeSelectionVisible
            {
                get
                {
                    // When the controller or its connection data is null, the lifted comparison on
                    // a null count is false, so the selector stays hidden.
                    return ApplicationController.Instance?.ConnectionData?.Offices.Count > 1;
                }
            }

            public int SelectedIndex
            {
                get
                {
                    // No selected office maps to index 0, the "All" sentinel.
                    if (Office == null)
                        return 0;
                    
                    // Matches on Id, not reference, because Offices returns a fresh list;
                    // FindIndex gives -1 when no entry matches.
                    return Offices.FindIndex(x => x.Id == Office.Id);
                } 
 
            }

            public Office Office
            {
                get
                {
                    return ApplicationController.Instance?.Office;
                }
                set
                {
                    // Comparing by Id makes reselecting the current office a no-op.
                    if (ApplicationController.Instance.Office?.Id != value?.Id)
                    {
                        // Any value with a null Id, including the "All" sentinel, is stored as
                        // null. Choosing "All" therefore clears the controller's office, and
                        // SelectedIndex later maps that back to 0.
                        var selectedOffice = (value?.Id != null) ? value : null;
                        ApplicationController.Instance.Office = selectedOffice;
                        OnPropertyChanged(nameof(Office));
                    }
                }
            }

            public string AMUserName
            {
                get
                {
                    return ApplicationController.Instance.Username;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
