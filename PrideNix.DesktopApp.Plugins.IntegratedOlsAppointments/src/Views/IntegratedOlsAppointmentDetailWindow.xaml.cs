namespace PrideNix.DesktopApp.Views
{
    using PrideNix.DesktopApp.Core.Api;
    using PrideNix.DesktopApp.Core.Controllers;
    using PrideNix.DesktopApp.Core.Models;
    using PrideNix.DesktopApp.Core.Views;
    using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
    using MahApps.Metro.Controls;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for IntegratedOlsAppointmentDetailWindow.xaml
    /// </summary>
    public partial class IntegratedOlsAppointmentDetailWindow : MetroWindow
    {
        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public Vm ViewModel { get; private set; }

        /// <summary>
        /// Gets the appoitment details.
        /// </summary>
        /// <value>
        /// The appoitment details.
        /// </value>
        private OlsAppointment OlsAppointment { get; set; }

        /// <summary>
        /// Sets the appointment.
        /// </summary>
        /// <param name="appointment">The appointment.</param>
        /// <param name="windowHeader">The window header.</param>
        /// <param name="showActionButtons">if set to <c>true</c> [show action buttons].</param>
        public void SetAppointment(IAppointment appointment, string windowHeader, bool showActionButtons = false)
        {
            // Only an OlsAppointment carries client data and a separate DateTime. Any other
            // appointment gets a stub holding just its id, so OlsAppointment is never left null.
            if (appointment is OlsAppointment olsAppointment)
            {
                this.OlsAppointment = olsAppointment;
                // DateTime.MinValue means no combined date and time was given, so the date-only
                // value is used. Both branches write to the caller's object, because appointment
                // and olsAppointment are the same instance.
                if (olsAppointment.DateTime != DateTime.MinValue)
                {
                    appointment.Date = olsAppointment.DateTime;
                }
                else
                {
                    appointment.Date = olsAppointment.Date;
                }

                // Without client data, the name, city and PersonId stay as they came. An empty
                // PersonId then hides the Client button and blocks both lookups.
                if (olsAppointment.ClientData != null)
                {
                    appointment.FirstName = olsAppointment.ClientData.FirstName;
                    appointment.LastName = olsAppointment.ClientData.Name;
                    appointment.City = olsAppointment.ClientData.City;
                    appointment.PersonId = olsAppointment.ClientData.Id;
                }


            }
            else
            {
                // The request id is filled with the appointment id too, since a plain appointment
                // has no separate request id.
                OlsAppointment = new OlsAppointment()
                {
                    AppointmentId = appointment.AppointmentId,
                    AppointmentRequestId = appointment.AppointmentId,
                };
            }

            // This must run after the fields above are copied. The setter raises change
            // notifications for Appointment and the values derived from it, and the button
            // visibilities read PersonId.
            this.ViewModel.Appointment = appointment;
            this.ViewModel.WindowHeader = windowHeader;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegratedOlsAppointmentDetailWindow"/> class.
        /// </summary>
        public IntegratedOlsAppointmentDetailWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ViewModel = new Vm();
            // The XAML bindings for WindowHeader, ClientButtonVisible and IsVirtualVisitVisible
            // resolve against this Vm.
            this.DataContext = ViewModel;
            this.PreviewKeyDown += IntegratedOlsAppointmentDetailWindow_PreviewKeyDown;
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the IntegratedOlsAppointmentDetailWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void IntegratedOlsAppointmentDetailWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window down, so Escape closes the window even when
            // the focused child would handle the key.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the Click event of the btnToggle control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            GridExtraActions.Visibility = GridExtraActions.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Handles the Click event of the btnVirtualVisit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void btnVirtualVisit_Click(object sender, RoutedEventArgs e)
        {
            var apiService = ApplicationController.Instance.GetApi<AmProviderServicesApi>();

            // An empty PersonId means no client is linked. The API is not called and the user is
            // told instead.
            if (!string.IsNullOrEmpty(this.ViewModel.Appointment.PersonId))
            {
                var patientData = await apiService.GetPatientAsync(this.ViewModel.Appointment.PersonId, true);
                // A failed call or empty data is shown and leaves the window open.
                if (patientData.Ok && patientData.Data != null)
                {
                    var patient = patientData.Data;

                    // A virtual visit needs at least one pet. A null Pets list counts as none,
                    // because null?.Count > 0 is false.
                    if (patient != null && patient.Pets?.Count > 0)
                    {
                        // The visit window opens modeless, with the fetched client as its context.
                        var inPrivateVisitWindow = new InstantPrivateVisit() { ViewModel = { ClientContext = patient } };
                        inPrivateVisitWindow.Show();
                    }
                    else
                    {
                        MessageBox.Show("this client doen't have any pets");
                    }
                }
                else
                {
                    MessageBox.Show(this, patientData.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("This Appointment doesn't yet have a client associated with it");
            }
        }

        /// <summary>
        /// Handles the Click event of the btnClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            var apiService = ApplicationController.Instance.GetApi<AmProviderServicesApi>();

            if (!string.IsNullOrEmpty(this.ViewModel.Appointment.PersonId))
            {
                var patientData = await apiService.GetPatientAsync(this.ViewModel.Appointment.PersonId);
                if (patientData.Ok && patientData.Data != null)
                {
                    // This window closes first. The result already fetched is then wrapped in a
                    // task, because ShowPrepareAction takes a Task rather than the data.
                    this.Close();
                    var dataTask = Task.Run(() => { return patientData; });
                    var window = (Application.Current.MainWindow as IMainWindow);
                    window.ShowPrepareAction(dataTask);
                }
                else
                {
                    MessageBox.Show(this, patientData.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("This Appointment doesn't yet have a client associated with it");
            }
        }

        /// <summary>
        /// View model for the window. Change notifications use explicit property names, so a
        /// renamed property must also be renamed in these strings.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private IAppointment _appointment;

            public IAppointment Appointment
            {
                get { return _appointment; }
                set
                {
                    _appointment = value;
                    OnPropertyChanged("Appointment");
                    // ClientButtonVisible, AreActionsEnabled and IsVirtualVisitVisible are derived
                    // from Appointment, so they are announced whenever Appointment changes.
                    OnPropertyChanged("ClientButtonVisible");
                    OnPropertyChanged("AreActionsEnabled");
                    OnPropertyChanged("IsVirtualVisitVisible");
                }
            }

            /// <summary>
            /// The window header
            /// </summary>
            private string _windowHeader = "Appointment Details";

            /// <summary>
            /// Gets or sets the window header.
            /// </summary>
            /// <value>
            /// The window header.
            /// </value>
            public string WindowHeader
            {
                get
                {
                    return _windowHeader;
                }
                set
                {
                    _windowHeader = value;
                    OnPropertyChanged("WindowHeader");
                }
            }

            /// <summary>
            /// Gets the is pet visible.
            /// </summary>
            /// <value>
            /// The is pet visible.
            /// </value>
            public Visibility IsPetVisible
            {
                get
                {
                    // Shown only for the "VET" market. AreActionsVisible uses the opposite test.
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Gets the actions enabled.
            /// </summary>
            /// <value>
            /// The actions enabled.
            /// </value>
            public bool AreActionsEnabled
            {
                get
                {
                    // Non-Ols appointments always allow actions. An OlsAppointment allows them
                    // only while ReplyAction is null or empty, meaning no reply has been recorded
                    // yet.
                    return !(Appointment is OlsAppointment olsAppointment) || string.IsNullOrEmpty(olsAppointment.ReplyAction);
                }
            }

            /// <summary>
            /// Gets the actions enabled.
            /// </summary>
            /// <value>
            /// The actions enabled.
            /// </value>
            public Visibility AreActionsVisible
            {
                get
                {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            /// <summary>
            /// Gets the is virtual visit visible.
            /// </summary>
            /// <value>
            /// The is virtual visit visible.
            /// </value>
            public Visibility IsVirtualVisitVisible
            {
                get
                {
                    var market = ApplicationController.Instance.Market;

                    // All three conditions must hold: actions still enabled, the "VET" market, and
                    // a non-blank PersonId. A whitespace-only id counts as blank here.
                    if (AreActionsEnabled && market == "VET" && !string.IsNullOrWhiteSpace(Appointment?.PersonId))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Gets the client button visible.
            /// </summary>
            /// <value>
            /// The client button visible.
            /// </value>
            public Visibility ClientButtonVisible
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(Appointment?.PersonId))
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Raises the <see cref="E:PropertyChanged" /> event.
            /// </summary>
            /// <param name="name">The name of the changed property.</param>
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                // With no subscribers the event is null, and nothing is raised.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
