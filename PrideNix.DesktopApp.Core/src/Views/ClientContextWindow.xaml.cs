/*
 * Shows the context of one client, held as a PatientDto that the caller assigns to
 * ViewModel.ClientContext. Which tabs and buttons appear is computed from the application's
 * market, whether the automation plugin is available, and whether the client has pets. The
 * client-file button raises an "OpenClientFile" application event carrying the client. The
 * virtual-visit button opens an InstantPrivateVisit window for the same client. Escape or the
 * close button closes the window.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for ClientContextWindow.xaml
    /// </summary>
    public partial class ClientContextWindow : MahApps.Metro.Controls.MetroWindow
    {

        #region Internal Types

        public class Vm : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private PatientDto clientContext;

            public PatientDto ClientContext
            {
                get => clientContext;

                set
                {
                    clientContext = value;
                    // IsVirtualVisitVisible is derived from the client's pets, so it is
                    // re-notified whenever the client changes.
                    OnPropertyChanged("ClientContext");
                    OnPropertyChanged("IsVirtualVisitVisible");
                }
            }

            /// <summary>
            /// Looks the text up under the "reminders" key of the application-wide labels and falls
            /// back to "Reminders" when the key is absent; the cast expects the stored value to be
            /// a string.
            /// </summary>
            public string RemindersLabel
            {
                get
                {
                    IDictionary<string, object> labels = ApplicationController.Instance.Labels;
                    if (!labels.ContainsKey("reminders"))
                    {
                        return "Reminders";
                    }

                    return (string)labels["reminders"];
                }
            }

            /// <summary>
            /// Computed from the market in the same way as IsPetVisible below; neither is notified,
            /// so both are read when bound.
            /// </summary>
            public Visibility PetsTabVisible
            {
                get
                {
                    if (ApplicationController.Instance.Market == "VET")
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }

            public Visibility IsPetVisible
            {
                get
                {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility IsVirtualVisitVisible
            {
                get
                {
                    // Example: a null client or null Pets makes the lifted comparison false,
                    // giving Collapsed; zero pets gives Collapsed; two pets gives Visible.
                    return clientContext?.Pets?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility IsClientFileVisible
            {
                get
                {
                    // Depends only on whether "AutomationBotPlugin" is available at the time the
                    // binding reads it.
                    return ApplicationController.Instance.IsPluginAvailable("AutomationBotPlugin") ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Public Properties

        public Vm ViewModel { get; set; }

        #endregion

        #region Constructor

        public ClientContextWindow()
        {
            InitializeComponent();

            ViewModel = new Vm();
            this.DataContext = ViewModel;

            PreviewKeyDown += ClientContextWindow_PreviewKeyDown;
        }

        #endregion

        #region Event Handlers

        private void ClientContextWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnClientFile_Click(object sender, RoutedEventArgs e)
        {
            // The event fires only when a client is loaded, and listeners match it by the
            // "OpenClientFile" name.
            if (ViewModel?.ClientContext != null)
            {
                ApplicationController.Instance.FireApplicationEvent(this, new ApplicationEventArgs<PatientDto>("OpenClientFile", ViewModel.ClientContext));
            }
        }

        private void btnVirtualVisit_Click(object sender, RoutedEventArgs e)
        {
            // The object initializer sets ClientContext on the new window's own view model rather
            // than replacing it. The window is shown modeless, so this window stays open next to
            // it.
            var window = new InstantPrivateVisit() { ViewModel = { ClientContext = ViewModel?.ClientContext } };
            window.Show();
        }
        #endregion
    }
}
