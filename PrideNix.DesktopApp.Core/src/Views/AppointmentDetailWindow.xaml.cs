/*
 * Shows the details of one appointment in a window that closes on Escape or its close button. A
 * caller fills it through SetAppointment, which updates the bound view model so the header and
 * fields refresh. The client button looks up the appointment's person through the provider
 * services API. On success it closes this window and passes the result to the main window's
 * prepare-action flow; on failure it stays open and shows the API's message.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for AppointmentDetailWindow.xaml
    /// </summary>
    public partial class AppointmentDetailWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Events

        #endregion Events

        #region Internal Classes

        /// <summary>
        /// View model bound as the window's DataContext; its computed visibility properties are
        /// read by bindings rather than stored.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private IAppointment _appointment;

            public IAppointment Appointment
            {
                get { return _appointment; }
                // ClientButtonVisible has no setter of its own, so raising its change here is what
                // refreshes the client button when a new appointment arrives.
                set { _appointment = value; OnPropertyChanged(); OnPropertyChanged("ClientButtonVisible"); }
            }
            private string _windowHeader = "Appointment Details";
            public string WindowHeader { get => _windowHeader; set { _windowHeader = value; OnPropertyChanged(); } }

            public Visibility IsPetVisible
            {
                get
                {
                    // Pet details show only when the market is exactly "VET"; the value is
                    // computed on each read and never notified, so it reflects the market when the
                    // binding reads it.
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            public Visibility ClientButtonVisible
            {
                get
                {
                    // Null-safe: with no appointment, or a PersonId that is null, empty or
                    // whitespace, the client button is collapsed.
                    return string.IsNullOrWhiteSpace(Appointment?.PersonId) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion Internal Classes

        #region Constructors

        public AppointmentDetailWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
             // The view model is created after InitializeComponent and assigned as DataContext
             // right after, so bindings resolve against this instance.
             ViewModel = new AppointmentDetailWindow.Vm();
            this.DataContext = ViewModel;
            
            // PreviewKeyDown tunnels from the window down, so Escape closes the window even while
            // a child control has focus.
            this.PreviewKeyDown += AppointmentDetailWindow_PreviewKeyDown;
        }

        #endregion Constructors

        #region Properties

        public Vm ViewModel { get; private set; }

        #endregion Properties

        #region Event Handlers

        private void AppointmentDetailWindow_PreviewKeyDown(object sender, KeyEventArgs e)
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
        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
            if (string.IsNullOrEmpty( ViewModel.Appointment.PersonId ) == false)
            {
                var ret = await api.GetPatientAsync(ViewModel.Appointment.PersonId, false);
                // The window closes and hands over only when the call succeeds with data;
                // otherwise it stays open and tells the failure.
                if (ret.Ok && ret.Data != null)
                {
                    // Closing first means the detail window is already gone when the main window
                    // takes over with the client.
                    Close();

                    var mainWindow = (Application.Current.MainWindow as Core.Views.IMainWindow);
                    // Wraps the already fetched result in a Task to match the parameter
                    // ShowPrepareAction takes, so the patient is not requested a second time.
                    var patientCall = System.Threading.Tasks.Task.Run(() => ret);
                    mainWindow.ShowPrepareAction(patientCall, null);
                }
                else
                {
                    MessageBox.Show(this, ret.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Shown without an owner, unlike the failure message above, which is owned by this
                // window.
                MessageBox.Show("This Appointment doesn't yet have a client associated with it");
            }
        }

        private void btnReply_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnArchive_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Replaces the appointment and the header; each view-model setter raises its own change
        /// notification, so an open window updates in place.
        /// </summary>
        public void SetAppointment(IAppointment appointment, string windowHeader, bool showActionButtons = false)
        {
            ViewModel.Appointment = appointment;
            ViewModel.WindowHeader = windowHeader;
        }
        #endregion Methods
    }
}
