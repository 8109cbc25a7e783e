/*
 * Shows a paged list of online-scheduled appointment requests from
 * AmIntegratedAppointmentRequestsApi, with page number, filter flags and date labels held in the
 * nested Vm. Loaded, the paging and reload buttons, a successful confirm or detail dialog, and
 * Vm's FetchNext event (raised whenever a filter flag flips) all lead to GetOlsAppointmentBg.
 * GetOlsAppointmentBg bumps loadCount and runs GetOlsAppointment on the thread pool. A fetch whose
 * number no longer matches loadCount drops its result and leaves the progress ring alone. Vm
 * re-raises change notifications when the application's Market or Labels change, so
 * market-dependent columns and the client label rebind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.Controls;
using Color = System.Windows.Media.Color;

namespace PrideNix.DesktopApp.Plugins.OlsAppointments.Views.Controls
{
    /// <summary>
    /// Interaction logic for OlsAppointmentListControl.xaml
    /// </summary>
    public partial class OlsAppointmentListControl : UserControl
    {
        private bool _dataLoaded;
        private bool _showingConfirmed;
        /// <summary>
        /// Counter of fetches started; each call to GetOlsAppointmentBg takes the next value, and
        /// only the fetch holding the latest value may publish its list or stop the progress ring.
        /// </summary>
        private int loadCount;


        public bool LoadingData { get; set; }

        public OlsAppointmentListControl()
        {
            InitializeComponent();
            ViewModel = new Vm();
            DataContext = ViewModel;
            LoadingData = false;
            _showingConfirmed = true;
            Loaded += OlsAppointmentListControl_Loaded;
            // FindResource throws if AccentBaseColorBrush cannot be resolved; HeadBackground falls
            // back to this brush on any day other than today.
            ViewModel.DefaultHeadBackground = FindResource("AccentBaseColorBrush");

            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);

            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;

            // Filter toggles in the view model reset to page 1 and raise FetchNext, which lands
            // here and reloads the list.
            ViewModel.FetchNext += ViewModel_FetchNext;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg",
                    ApplicationController.Instance.Market);
            }
        }

        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>

            {
                VisualBrush myVisualBrush = new VisualBrush()
                { Stretch = Stretch.UniformToFill };
                Grid myGrid = new Grid() { ClipToBounds = true };
                Image myImage = new Image()
                {
                    Margin = new Thickness(-10,-10,-10,-10),
                    Opacity = 0.5
                };


                myImage.Source = new BitmapImage(
                    new Uri(Images.BuildImagePath(image, market)));

                myGrid.Children.Add(myImage);
                myVisualBrush.Visual = myGrid;
                this.Background = myVisualBrush;
            });
        }



        public Vm ViewModel { get; set; }

        private void ViewModel_FetchNext(object sender, EventArgs e)
        {
            GetOlsAppointmentBg();
        }

        private void OlsAppointmentListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetches only if the control is visible when Loaded fires; otherwise the list stays
            // empty until a paging, reload or filter action.
            if (IsVisible) GetOlsAppointmentBg();
        }

        private void GetOlsAppointmentBg()
        {
            // Incremented before the task starts, so starting a second fetch makes the first
            // stale: with loads 1 and 2 both running, load 1 finishing later sees loadCount 2 and
            // returns.
            var load = ++loadCount;
            ControlProgressRing.IsActive = true;
            // The fetch runs off the UI thread. The finally stops the ring and shows the grid even
            // if the request throws, unless a newer fetch has started since. The grid starts
            // collapsed in XAML and first appears here.
            Task.Run(async () =>
            {
                try
                {
                    await GetOlsAppointment(load);
                }
                catch (Exception ex)
                {
                    // This catch runs on a thread-pool thread, so the message box goes through the
                    // controller's CheckAndInvokeAsync; it appears for any failed fetch, stale or
                    // not.
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                        MessageBox.Show(ex.Message, "Loading Appointments Failed", MessageBoxButton.OK, MessageBoxImage.Warning));
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        OlsAppointmentsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        private async Task GetOlsAppointment(int load)
        {
            // Swaps in an empty collection so old rows disappear while the request runs; a null
            // list stays null until the first successful result.
            if (ViewModel.OlsAppointments != null)
                ViewModel.OlsAppointments = new ObservableCollection<OlsAppointment>();

            var api = ApplicationController.Instance.GetApi<AmIntegratedAppointmentRequestsApi>();
            // The Vm setters keep exactly one of the three flags true, so exactly one check below
            // fires: All maps to All, Confirmed to ActedUpon, Unconfirmed to NotActedUpon; in the
            // starting state only Unconfirmed is set, giving NotActedUpon.
            var filterOption = AmIntegratedAppointmentRequestsApi.EventFilter.NotActedUpon;
            if (ViewModel.ShowAllAppointments) filterOption = AmIntegratedAppointmentRequestsApi.EventFilter.All;
            if (ViewModel.ShowConfirmedAppointments) filterOption = AmIntegratedAppointmentRequestsApi.EventFilter.ActedUpon;
            if (ViewModel.ShowUnconfirmedAppointments) filterOption = AmIntegratedAppointmentRequestsApi.EventFilter.NotActedUpon;
            var appointmentsResults = await api.GetAppointmentRequests(ViewModel.PageNumber, filterOption, true, 100);
            // A newer fetch has started since: its result is the one shown.
            if (load != loadCount) return;
            // A response that is not Ok is not reported to the user; the list stays as cleared
            // above.
            if (appointmentsResults.Ok)
            {
                ViewModel.OlsAppointments = new ObservableCollection<OlsAppointment>(appointmentsResults.Data);
            }

            // Both flags are set after any fetch that passes the staleness check, whether the
            // response was Ok or not.
            LoadingData = true;
            _dataLoaded = true;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Checked here even though the PageNumber setter ignores 0, because without it the
            // reload below would still run and refetch page 1.
            if (ViewModel.PageNumber > 1)
            {
                ViewModel.PageNumber--;
                GetOlsAppointmentBg();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is checked; a page past the last is requested and whatever the API
            // returns is shown.
            ViewModel.PageNumber++;
            GetOlsAppointmentBg();
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetOlsAppointmentBg();
        }

        private void ConfirmedToggleSwitch_OnIsCheckedChanged(object sender, System.EventArgs e)
        {
        }


        private async void btnConfirm_Click(object sender, System.EventArgs e)
        {
            // The clicked button's DataContext is the row item; if it is not an OlsAppointment,
            // appointment is null and the dialog still opens but nothing is sent.
            var appointment = ((FrameworkElement)sender).DataContext as OlsAppointment;
            var controller = ApplicationController.Instance;
            var api = controller.GetApi<AmIntegratedAppointmentRequestsApi>();
            var machineName = controller.MachineName;
            string message = null;
            var messageWindow = new MessageWindow
            {
                Owner = ApplicationController.Instance.MainWindow as Window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks until the message window closes; only a true result sends the
            // confirmation, while false or null drops it.
            var result = messageWindow.ShowDialog();
            if (result.GetValueOrDefault())
            {
                message = messageWindow.ViewModel.Message;
                if (appointment != null)
                {
                    // Sends the request id, the typed message and this machine's name; on success
                    // the current page reloads with the same filter.
                    var response = await api.Confirm(appointment.AppointmentRequestId, message, machineName);
                    if (response.Ok)
                    {
                        GetOlsAppointmentBg();
                    }
                    else
                    {
                        // The failure text comes from the response and is shown only when
                        // MainWindow is a Window; otherwise the failure goes unreported.
                        if (ApplicationController.Instance.MainWindow is Window win)
                        {
                            MessageBox.Show(win, response.Message, "Appointment Confirm Failed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Reuses the row handler with the button as sender; that handler reads only the
            // sender's DataContext and never e, so null is passed for the mouse arguments.
            DataGridRow_MouseUp(sender, null);
        }


        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var appointment = ((FrameworkElement)sender).DataContext as OlsAppointment;
            if (appointment != null)
            {
                var detailWindow = new OlsAppointmentDetailWindow();
                detailWindow.SetAppointment(appointment,"",true);
                detailWindow.Owner = (Window)ApplicationController.Instance.MainWindow;
                detailWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The detail window is modal over the main window; a true result reloads the
                // current page, and any other result leaves the list as is.
                var result = detailWindow.ShowDialog();
                if (result.GetValueOrDefault())
                {
                    GetOlsAppointmentBg();
                }
            }
        }

        private void OlsAppointmentsGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            // Grid validation errors are only written to the console.
            Console.Write(e.ToString());
        }

        /// <summary>
        /// Holds the page number, the three mutually exclusive filter flags, the loaded list and
        /// the date-label logic; its filter setters drive reloads through FetchNext.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private int _pageNumber = 1;
            private ObservableCollection<OlsAppointment> _olsAppointments;
            private bool _showUnconfirmedAppointments = true;
            private bool _showAllAppointments = false;
            private bool _showConfirmedAppointments = false;

            public Vm()
            {
                // Lets label and market-dependent bindings re-read their values when the
                // application raises Labels or Market.
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }

            private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
            {
                if (propertyname == "Labels")
                {
                    OnPropertyChanged("ClientLabel");
                }
                else if (propertyname == "Market")
                {
                    // These three depend on Market, so their bindings must re-read after a market
                    // change.
                    OnPropertyChanged("IsPatientVisible");
                    OnPropertyChanged("AreActionsVisible");
                    OnPropertyChanged("IsAppointmentVisible");
                }
            }

            public object DefaultHeadBackground { get; set; }

            /// <summary>
            /// Orange when CurrentDateTime falls on today's date; otherwise the accent brush the
            /// control assigned, which is null until that assignment.
            /// </summary>
            public object HeadBackground
            {
                get
                {
                    if (_currentDateTime.Date == DateTime.Today)
                    {
                        return Brushes.Orange;
                    }

                    return DefaultHeadBackground;
                }
            }

            public DateTime CurrentDateTime
            {
                get => _currentDateTime;
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged("CurrentDateTime");
                    OnPropertyChanged("LabelA");
                    OnPropertyChanged("LabelB");
                }
            }

            public Visibility IsPatientVisible
            {
                get
                {
                    // IsPatientVisible and IsAppointmentVisible show only for the "VET" market;
                    // AreActionsVisible is the inverse and shows for every other market.
                    if (ApplicationController.Instance.Market != "VET") return Visibility.Collapsed;
                    return Visibility.Visible;
                }
            }

            public string ClientLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    // Falls back to "Client" when the application labels have no "patient" entry;
                    // a present entry is cast to string, so a non-string value throws.
                    if (!labels.ContainsKey("patient")) return "Client";
                    return (string)labels["patient"];
                }
            }

            public Visibility AreActionsVisible
            {
                get
                {
                    if (ApplicationController.Instance.Market != "VET") return Visibility.Visible;
                    return Visibility.Collapsed;
                }
            }

            public Visibility IsAppointmentVisible
            {
                get
                {
                    if (ApplicationController.Instance.Market != "VET") return Visibility.Collapsed;
                    return Visibility.Visible;
                }
            }


            /// <summary>
            /// Field initializers run before the constructor regardless of where they are declared,
            /// so CurrentDateTime starts at today's midnight.
            /// </summary>
            private DateTime _currentDateTime = DateTime.Today;

            public string LabelA => GetLabelA(CurrentDateTime);

            public string LabelB => GetLabelB(CurrentDateTime);


            public string Title
            {
                get
                {
                    // Only the unconfirmed flag changes the title; the confirmed and all views
                    // share the generic title.
                    if (_showUnconfirmedAppointments) return "Pending Online Scheduled Appointments";
                    return "Online Scheduled Appointments";
                }
            }

            public ObservableCollection<OlsAppointment> OlsAppointments
            {
                get => _olsAppointments;
                set
                {
                    _olsAppointments = value;
                    OnPropertyChanged("OlsAppointments");
                }
            }

            public Visibility AppointmentListVisible
            {
                get
                {
                    // Visible only for a non-null, non-empty list.
                    if (_olsAppointments != null && _olsAppointments.Count > 0)
                        return Visibility.Visible;
                    return Visibility.Collapsed;
                }
            }

            public int PageNumber
            {
                get => _pageNumber;
                set
                {
                    // Values below 1 are dropped without notification, so the page number never
                    // goes below 1.
                    if (value < 1) return;
                    _pageNumber = value;
                    OnPropertyChanged("PageNumber");
                    OnPropertyChanged("BtnPreviousEnable");
                }
            }

            /// <summary>
            /// Recomputed from _pageNumber; the PageNumber setter raises its change so the Previous
            /// button enables from page 2 on.
            /// </summary>
            public bool BtnPreviousEnable => _pageNumber > 1;

            public bool ShowAllAppointments
            {
                get => _showAllAppointments;
                set
                {
                    if (_showAllAppointments == value) return;
                    _showAllAppointments = value;
                    // Turning All on clears the other two; turning it off falls back to Confirmed,
                    // not Unconfirmed, so exactly one flag stays true.
                    if (value)
                    {
                        _showConfirmedAppointments = false;
                        _showUnconfirmedAppointments = false;
                    }
                    else
                    { 
                        _showConfirmedAppointments = true;
                        _showUnconfirmedAppointments = false;
                    }
                    OnPropertyChanged("ShowAllAppointments");
                    OnPropertyChanged("ShowConfirmedAppointments");
                    OnPropertyChanged("ShowUnconfirmedAppointments");
                    OnPropertyChanged("Title");

                    // Every filter change restarts at page 1 and then raises FetchNext, which the
                    // control handles by reloading.
                    PageNumber = 1;
                    OnFetchNext();
                }
            }
            
            public bool ShowConfirmedAppointments
            {
                get => _showConfirmedAppointments;
                set
                {
                    if (_showConfirmedAppointments == value) return;
                    _showConfirmedAppointments = value;
                    if (value)
                    {
                        _showAllAppointments = false;
                        _showUnconfirmedAppointments = false;
                    }
                    else
                    { 
                        // Turning Confirmed off selects Unconfirmed.
                        _showAllAppointments = false;
                        _showUnconfirmedAppointments = true;
                    }
                    OnPropertyChanged("ShowAllAppointments");
                    OnPropertyChanged("ShowConfirmedAppointments");
                    OnPropertyChanged("ShowUnconfirmedAppointments");
                    OnPropertyChanged("Title");

                    PageNumber = 1;
                    OnFetchNext();
                }
            }
            
            public bool ShowUnconfirmedAppointments
            {
                get => _showUnconfirmedAppointments;
                set
                {
                    if (_showUnconfirmedAppointments == value) return;
                    _showUnconfirmedAppointments = value;
                    if (value)
                    {
                        _showAllAppointments = false;
                        _showConfirmedAppointments = false;
                    }
                    else
                    { 
                        // Turning Unconfirmed off selects Confirmed, so toggling either one alone
                        // flips between the two.
                        _showAllAppointments = false;
                        _showConfirmedAppointments = true;
                    }
                    OnPropertyChanged("ShowAllAppointments");
                    OnPropertyChanged("ShowConfirmedAppointments");
                    OnPropertyChanged("ShowUnconfirmedAppointments");
                    OnPropertyChanged("Title");
                    PageNumber = 1;
                    OnFetchNext();
                }
            }

            public AppointmentDto SelectedAppointment { get; set; }

            public event FetchNextEventHandler FetchNext;

            protected void OnFetchNext()
            {
                FetchNext?.Invoke(this, new EventArgs());
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }


            public string GetLabelA(DateTime date)
            {
                // Both sides are at midnight, so TotalDays is a whole number of days, positive for
                // future dates.
                var span = date.Date.Subtract(DateTime.Today);
                var diff = (int)span.TotalDays;
                // Examples: 0 gives "Today", 1 "Tomorrow", -1 "Yesterday", -2 or -3 the count with
                // pluralized "day" and "ago", 2 or 3 "in" with the count, and 4 or more days
                // either way only the weekday name, such as "Friday".
                switch (diff)
                {
                    case 0:
                        return "Today";
                    case 1:
                        return "Tomorrow";
                    case -1:
                        return "Yesterday";
                    default:
                        if (Math.Abs(diff) > 3)
                            return date.DayOfWeek.ToString();
                        // 0 and -1 are handled above, so only -2 and -3 reach this branch.
                        if (diff <= 0)
                            return $"{Math.Abs(diff)} {"day".Pluralize(diff)} ago";
                        return $"in {diff} {"day".Pluralize(diff)}";
                }
            }

            public string GetLabelB(DateTime date)
            {
                var span = date.Date.Subtract(DateTime.Today);
                var diff = (int)span.TotalDays;
                // Integer division truncates toward zero: 45 days gives 1, -45 gives -1, -75 gives
                // -2; spans of 29 days or fewer never reach the month branch.
                var diffMonths = diff / 30;
                if (Math.Abs(diff) > 29)
                {
                    if (diff > 0)
                        return $"(in {diffMonths} {"month".Pluralize(diffMonths)})";
                    // -30 to -59 days give diffMonths -1 and "(last month)"; -60 to -89 give 2
                    // with the pluralized "month" and "ago".
                    if (diffMonths == -1)
                        return "(last month)";
                    return $"({Math.Abs(diffMonths)} {"month".Pluralize(diffMonths)} ago)";
                }

                // 4 to 29 days away on either side get a bracketed day count; within 3 days the
                // weekday is shown, prefixed with "last" for past dates, e.g. two days before a
                // Wednesday gives "(last Monday)".
                if (Math.Abs(diff) > 3)
                {
                    if (diff <= 0)
                        return $"({Math.Abs(diff)} {"day".Pluralize(diff)} ago)";
                    return $"(in {diff} {"day".Pluralize(diff)})";
                }

                if (diff >= 0)
                    return $"({date.DayOfWeek})";
                return $"(last {date.DayOfWeek})";
            }
        }

        /// <summary>
        /// Same signature as EventHandler; Vm raises FetchNext through it.
        /// </summary>
        public delegate void FetchNextEventHandler(object sender, EventArgs e);
    }
}
