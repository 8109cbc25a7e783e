/*
 * Shows the details of one refill in a centred window that closes on Escape or on the close
 * button. The caller supplies the refill through SetRefill, which stores it on the view model. The
 * view model then tells bindings that both the refill and the client button's visibility have
 * changed. The client button looks up the patient by person id and, on success, closes this window
 * and passes the result to the main window.
 */
using System;
using System.Windows;
using System.Windows.Input;

using MahApps.Metro.Controls;

using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.Refills.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RestSharp;


namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for RefillsDetailWindow.xaml
    /// </summary>
    public partial class RefillsDetailWindow : MetroWindow
    {
        public Vm ViewModel { get; private set; }

        private Refill Refill { get; set; }


        /// <summary>
        /// Call this before the client button is used, because btnClient_Click reads the refill
        /// from the view model.
        /// </summary>
        public void SetRefill(Refill refill)
        {
            this.ViewModel.Refill = refill;
        }


        public RefillsDetailWindow()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.ViewModel = new Vm();
            this.DataContext = this.ViewModel;
            this.PreviewKeyDown += RefillsDetailWindow_PreviewKeyDown;

        }

        /// <summary>
        /// PreviewKeyDown is a tunnelling event, so Escape reaches the window before any focused
        /// child can handle it.
        /// </summary>
        private void RefillsDetailWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only PersonId decides whether a lookup happens. A refill with a blank PersonId skips the
        /// API call and reaches the message box at the end, even if it has a ClientId.
        /// </summary>
        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();

            if (!string.IsNullOrEmpty(this.ViewModel.Refill.PersonId))
            {
                var ret = await api.GetPatientAsync(this.ViewModel.Refill.PersonId, false);
                // A failed lookup or empty data leaves the window open and is shown.
                if (ret.Ok && ret.Data != null)
                {
                    this.Close();

                    var window = Application.Current.MainWindow as IMainWindow;
                    // ShowPrepareAction takes a task, so the result already in hand is wrapped in
                    // a task that completes with that same value.
                    var task = System.Threading.Tasks.Task.Run(() => { return ret; });
                    window.ShowPrepareAction(task, null);
                }
                else
                {
                    MessageBox.Show(this, ret.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Returning here keeps the no-client message from appearing after a lookup has
                // been attempted.
                return;
            }

            MessageBox.Show("This Review doesn't yet have a client associated with it");
        }


        public class Vm : INotifyPropertyChanged
        {
            private Refill _refill;
            public Refill Refill 
            {
                get { return _refill; }
                set 
                {
                    _refill = value;
                    OnPropertyChanged();
                    // ClientButtonVisible is computed from Refill and has no setter, so its change
                    // has to be raised here by name whenever the refill is replaced.
                    OnPropertyChanged("ClientButtonVisible");
                }
            }

            private string _windowHeader = "Client Refill Details";
            public string WindowHeader
            {
                get { return _windowHeader; }
                set
                {
                    _windowHeader = value;
                    OnPropertyChanged();
                }
            }

            public string WindowTitle
            {
                get { return "Client Review"; }
            }

            public string HeaderText
            {
                get { return "Client Review"; }
            }


            /// <summary>
            /// Visible when the refill has a non-blank PersonId or a non-blank ClientId. A null
            /// refill, or one where both are blank, collapses the button. For example, PersonId
            /// null and ClientId "42" gives Visible.
            /// </summary>
            public Visibility ClientButtonVisible
            {
                get 
                {
                    if (!string.IsNullOrWhiteSpace(this.Refill?.PersonId) || !string.IsNullOrWhiteSpace(this.Refill?.ClientId))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
            public Vm()
            {
            }


            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

        }

    }
}
