/*
 * Detail dialog for one appointment, from which a user can open the linked client or reply to,
 * reschedule, confirm or archive an online scheduling request. SetAppointment must run before the
 * window is shown, because it fills the view model the XAML binds to and stores the OlsAppointment
 * whose request id every action sends. Each action opens a nested modal prompt where it needs
 * input, then calls the requests API with that id and the machine name. On success the window
 * closes with a true dialog result; on failure it stays open and shows the API message. The view
 * model derives button visibility and enablement from the appointment and the market.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for OlsAppointmentDetailWindow.xaml
    /// </summary>
    public partial class OlsAppointmentDetailWindow
    {
        public Vm ViewModel { get; private set; }
        private OlsAppointment OlsAppointment { get; set; }
        
        /// <summary>
        /// For an OlsAppointment, appointment and olsAppointment are the same object, so the
        /// assignments below copy the request's own fields into the IAppointment properties the
        /// view binds to.
        /// </summary>
        public void SetAppointment(IAppointment appointment, string windowHeader, bool showActionButtons = false)
        {
            var olsAppointment = appointment as OlsAppointment;
            if (olsAppointment != null)
            {
                OlsAppointment = olsAppointment;
                // A filled DateTime, which carries both date and time, wins; MinValue means it was
                // never set, so the plain Date is used instead.
                if (olsAppointment.DateTime != DateTime.MinValue)
                    appointment.Date = olsAppointment.DateTime;
                else
                    appointment.Date = olsAppointment.Date;

                // Client fields are copied only when ClientData is present. Otherwise the
                // appointment keeps its own name, city and person id, and the person id decides
                // whether the client button shows.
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
                // Any other appointment type gets a stub whose request id is the appointment id,
                // so actions are sent under that id, and whose date is the appointment's.
                OlsAppointment = new OlsAppointment()
                {
                    AppointmentId = appointment.AppointmentId,
                    AppointmentRequestId = appointment.AppointmentId,
                    Date = appointment.Date
                };

            }

            // Setting Appointment also raises ClientButtonVisible and AreActionsEnabled, so it
            // must come after the fields above are filled.
            ViewModel.Appointment = appointment;
            ViewModel.WindowHeader = windowHeader;
        }

        public OlsAppointmentDetailWindow()
        {
            
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            DataContext = ViewModel;
            PreviewKeyDown += OlsAppointmentDetailWindow_PreviewKeyDown;
        }

        private void OlsAppointmentDetailWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Visible, including Hidden, shows the extra actions, and the
            // next click collapses them.
            switch (GridExtraActions.Visibility)
            {
                case Visibility.Visible:
                    GridExtraActions.Visibility = Visibility.Collapsed;
                    break;
                default:
                    GridExtraActions.Visibility = Visibility.Visible;
                    break;
            }
        }

        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            var api = ApplicationController.Instance
                .GetApi<AmProviderServicesApi>();

            // An appointment without a person id cannot be looked up, so only a notice is shown.
            if (!string.IsNullOrEmpty(ViewModel.Appointment.PersonId))
            {
                var ret = await api.GetPatientAsync(ViewModel.Appointment.PersonId, false);
                if (ret.Ok && ret.Data != null)
                {
                    // This window closes first, and the loaded result is handed to the main window
                    // as a task that completes with it at once.
                    Close();
                    (Application.Current.MainWindow as IMainWindow)
                        .ShowPrepareAction(Task.Run(() => { return ret; }), null);
                }
                else
                {
                    // A failed lookup, or a success with no data, leaves this window open.
                    MessageBox.Show(this, ret.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("This Appointment doesn't yet have a client associated with it");
            }
        }

        private async void btnReply_Click(object sender, RoutedEventArgs e)
        {
            var appController = ApplicationController.Instance;
            var appointmentsApi = appController.GetApi<AmIntegratedAppointmentRequestsApi>();
            var machineName = appController.MachineName;

            MessageWindow window = new MessageWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the prompt closes, and only a true result goes on to send
            // anything.
            var result = window.ShowDialog();
            string message = null;
            if(result.GetValueOrDefault())
            {
                message = window.ViewModel.Message;

                if(OlsAppointment != null)
                {
                    var apiResult = await appointmentsApi.Reply(OlsAppointment.AppointmentRequestId, message, machineName, true);
                    if (apiResult.Ok)
                    {
                        // Setting DialogResult needs this window to have been opened with
                        // ShowDialog; the true result tells the opener that an action succeeded.
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(this, apiResult.Message, "Appointment Reply Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// The picker starts at the appointment's date (for a request, the date SetAppointment
        /// wrote onto it). The chosen day and time are sent as the new slot.
        /// </summary>
        private async void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
            var appController = ApplicationController.Instance;
            var appointmentsApi = appController.GetApi<AmIntegratedAppointmentRequestsApi>();
            var machineName = appController.MachineName;

            DateTime dateTime = DateTime.Now;
            
            DatePickWindow window = new DatePickWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.SetDateTime(this.OlsAppointment.Date);
            var result = window.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // The picked value has no seconds, because GetDateTime builds it from the day,
                // hour and minute.
                dateTime = window.GetDateTime();

                if (OlsAppointment != null)
                {
                    // Unlike Reply and Confirm, rescheduling sends no message text.
                    var apiResult = await appointmentsApi.Reschedule(OlsAppointment.AppointmentRequestId, dateTime, machineName);
                    if (apiResult.Ok)
                    {
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(this, apiResult.Message, "Schedule Appointment Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            var appController = ApplicationController.Instance;
            var appointmentsApi = appController.GetApi<AmIntegratedAppointmentRequestsApi>();
            var machineName = appController.MachineName;
            string message = null;

            MessageWindow window = new MessageWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Confirm uses the same message prompt as Reply, and cancelling the prompt confirms
            // nothing.
            var result = window.ShowDialog();
            if (result.GetValueOrDefault())
            {
                message = window.ViewModel.Message;

                if (OlsAppointment != null)
                {
                    var apiResult = await appointmentsApi.Confirm(OlsAppointment.AppointmentRequestId, message, machineName);
                    if (apiResult.Ok)
                    {
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(this, apiResult.Message, "Appointment Confirm Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private async void btnArchive_Click(object sender, RoutedEventArgs e)
        {
            var appController = ApplicationController.Instance;
            var appointmentsApi = appController.GetApi<AmIntegratedAppointmentRequestsApi>();
            var machineName = appController.MachineName;

            if (OlsAppointment != null)
            {
                // Archiving is sent straight away, with no prompt and no confirmation step.
                var apiResult = await appointmentsApi.Archive(OlsAppointment.AppointmentRequestId, machineName);
                if (apiResult.Ok)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    MessageBox.Show(this, apiResult.Message, "Appointment Archive Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        

        /// <summary>
        /// Set as the DataContext in the constructor. It holds the shown appointment and the
        /// header, plus read-only values the XAML uses to show or enable parts of the window.
        /// </summary>
        public class Vm : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            
            /// <summary>
            /// The default header stays until SetAppointment supplies the caller's header.
            /// </summary>
            private string _windowHeader = "Appointment Details";
            private IAppointment _appointment;
            public IAppointment Appointment {
                get { return _appointment; }
                // ClientButtonVisible and AreActionsEnabled are derived from Appointment, so they are raised here as well.
                set { _appointment = value; OnPropertyChanged("Appointment"); OnPropertyChanged("ClientButtonVisible"); OnPropertyChanged("AreActionsEnabled"); }
            }

            public string WindowHeader {
                get { return _windowHeader; }
                set { _windowHeader = value; OnPropertyChanged("WindowHeader"); }
            }

            /// <summary>
            /// Pet details show only in the VET market, while AreActionsVisible hides the action
            /// buttons there, so the two are opposites.
            /// </summary>
            public Visibility IsPetVisible
            {
                get
                {
                    // Market is read on each get, but no PropertyChanged is raised for this or
                    // AreActionsVisible, so a binding keeps the value it first read.
                    if (ApplicationController.Instance.Market == "VET")
                        return Visibility.Visible;

                    return Visibility.Collapsed;
                }
            }

            public bool AreActionsEnabled
            {
                get
                {
                    // Actions stay enabled for any non-request appointment and for a request with
                    // no reply action yet, and are disabled once one is recorded. A
                    // whitespace-only value counts as recorded here, while the plugin's
                    // unconfirmed check treats it as blank.
                    var olsAppointment = Appointment as OlsAppointment;
                    if (olsAppointment == null || string.IsNullOrEmpty(olsAppointment.ReplyAction))
                        return true;

                    return false;
                }
            }

            public Visibility AreActionsVisible
            {
                get
                {
                    if (ApplicationController.Instance.Market == "VET")
                        return Visibility.Collapsed;

                    return Visibility.Visible;
                }
            }

            public Visibility ClientButtonVisible
            {
                get
                {
                    // The null-conditional covers the time before SetAppointment runs, and a blank
                    // or whitespace person id hides the button.
                    if (!string.IsNullOrWhiteSpace(Appointment?.PersonId))
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }
            /// <summary>
            /// Every caller here passes the name explicitly, so CallerMemberName only applies when
            /// the method is called with no argument.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }

            public Vm()
            {
            }
        }
    }
}
