/*
 * Shows one client's details in the prepare-action flyout, bound through the nested Vm's Patient
 * property. A caller hands over either a ready PatientDto or a pending API task. For a task, a
 * placeholder named "Loading ..." shows until the response arrives. Every SetPatient call bumps
 * loadCount, so a late task result never overwrites a patient set afterwards. The More Info button
 * fetches the patient again with an extra flag and shows the result in a modal
 * ClientContextWindow.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Interfaces;
using MahApps.Metro.IconPacks;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for PrepareClientInfoControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "PrepareActionFlyout")]
    public partial class PrepareClientInfoControl : UserControl, ITabView, INotifyPropertyChanged, IPatientView
    {
        private static Logger _logger = new Logger(typeof(PrepareClientInfoControl));

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.Account; }
        }

        public string ViewId
        {
            get { return "PrepareClientInfo"; }
        }

        public string TabToolTip
        {
            get { return "Client Info"; }
        }

        public int PreferedPosition { get { return 1000; } }


        public class Vm : INotifyPropertyChanged
        {
            private PatientDto patient;
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


            public PatientDto Patient
            {
                get { return this.patient; }
                set { this.patient = value; this.OnPropertyChanged("Patient"); }
            }

            protected void OnPropertyChanged(string name)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public Vm ViewModel { get; set; }

        /// <summary>
        /// Shared by both SetPatient overloads and compared on the dispatcher thread when a task
        /// finishes.
        /// </summary>
        private int loadCount;

        public PrepareClientInfoControl()
        {
            this.InitializeComponent();

            this.ViewModel = new Vm();
            this.DataContext = this.ViewModel;
        }

        public void SetPatient(PatientDto patient, string appointmentId = null)
        {
            // Bumped without keeping the value, so any task still pending from the other overload
            // sees a mismatch and discards its result.
            ++loadCount;
            this.ViewModel.Patient = patient;
        }

        public void SetPatient(Task<ApiResponse<PatientDto>> patientTask, string appointmentId = null)
        {
            var load = ++loadCount;
            // Placeholder bound until the response arrives; if the response is not Ok, it stays in
            // place.
            this.ViewModel.Patient = new PatientDto() { Name = "Loading ..." };
            // The wait happens off the UI thread, and the result comes back through
            // Dispatcher.Invoke before any bound property is set.
            Task.Run(async () =>
            {
                var patientResponse = await patientTask;
                if (patientResponse.Ok)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Example: a task started with load 3 finishes after a direct SetPatient
                        // has raised loadCount to 4, so its patient is dropped.
                        if (load != loadCount)
                            return;
                        this.ViewModel.Patient = patientResponse.Data;
                    });
                }
            });
        }

        private async void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            // Fetches the bound patient again with the second argument true; a response that is
            // not Ok opens nothing.
            var response = await ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(this.ViewModel.Patient.Id, true);
            if (response.Ok)
            {
                var window = new ClientContextWindow();
                window.ViewModel.ClientContext = response.Data;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Owned by the main window so that CenterOwner centres it there; ShowDialog blocks
                // this handler until the window closes.
                window.Owner = (Window)ApplicationController.Instance.MainWindow;
                window.ShowDialog();
            }
        }
    }
}
