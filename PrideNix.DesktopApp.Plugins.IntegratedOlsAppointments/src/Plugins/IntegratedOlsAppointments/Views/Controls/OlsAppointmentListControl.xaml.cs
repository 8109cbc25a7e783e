/*
 * Shows one page of online appointment requests in a grid, fetched from
 * AmIntegratedAppointmentRequestsApi on a worker task. Paging buttons, reload, the Loaded event
 * and the view model's FetchNext event all go through GetOlsAppointmentBg. That method numbers
 * each load so that a reply arriving after a newer request began is dropped. The nested Vm holds
 * the page number and the list, and turns the controller's Market and Labels changes into property
 * notifications for bindings. Rows open a modal detail window for the clicked appointment.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
using PrideNix.DesktopApp.Views;


namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Views.Controls
{
    /// <summary>
    /// Interaction logic for OlsAppointmentListControl.xaml
    /// </summary>
    /// 

    public partial class OlsAppointmentListControl
    {
        /// <summary>
        /// Set to true after the first load that was not overtaken completes. The shown code never
        /// resets it to false.
        /// </summary>
        public bool LoadingData { get; set; }
        private bool _dataLoaded;
        private bool _showingConfirmed;
        /// <summary>
        /// Counts every load started. Each load keeps its own number and compares it with this
        /// counter to learn whether a newer load has begun.
        /// </summary>
        private int loadCount;

        public OlsAppointmentListControl()
        {
            InitializeComponent();
            ViewModel = new Vm();
            DataContext = ViewModel;
            LoadingData = false;
            _showingConfirmed = true;
            Loaded += OlsAppointmentListControl_Loaded;
            // The resource brush is stored on the view model, which returns it as the header
            // background for any date other than today.
            ViewModel.DefaultHeadBackground = FindResource("AccentBaseColorBrush");
            // Sets the background once here. Instance_ApplicationPropertyChanged rebuilds it when
            // the market changes.
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            ViewModel.FetchNext += ViewModel_FetchNext;

        }

        void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Builds a VisualBrush from a grid holding the image at half opacity. The image has a -10
        /// margin and the grid clips to its bounds, so the image edges fall outside the visible
        /// area. UniformToFill fills the whole control without distortion. The image path comes
        /// from Images.BuildImagePath using the file name and market.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {

            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                var brush = new System.Windows.Media.VisualBrush { Stretch = System.Windows.Media.Stretch.UniformToFill};
                var grid = new Grid { ClipToBounds = true };
                var img = new Image { Margin = new Thickness(-10), Opacity = 0.5 };
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);
                brush.Visual = grid;
                this.Background = brush;
            });
        }

        public Vm ViewModel { get; set; }

        void ViewModel_FetchNext(object sender, EventArgs e)
        {
            GetOlsAppointmentBg();
        }

        void OlsAppointmentListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire for a control that is not shown, so a fetch starts only when the
            // control is visible.
            if (IsVisible)
            {
                GetOlsAppointmentBg();
            }
        }

        /// <summary>
        /// Shows the ring on the calling thread, loads on a worker, then hides the ring and shows
        /// the grid through the controller, even when the request fails or throws. A load that a
        /// newer one has overtaken leaves the list and the ring to the newer one.
        /// </summary>
        private void GetOlsAppointmentBg()
        {
            // Captured before the task starts. Example: two fast Next clicks start loads 1 and 2.
            // When load 1 returns, loadCount is 2, so load 1 neither replaces the list nor hides
            // the ring.
            var load = ++loadCount;
            ControlProgressRing.IsActive = true;
            Task.Run(async () =>
            {
                try
                {
                    await GetOlsAppointment(load);
                }
                catch (Exception ex)
                {
                    // Exceptions from the fetch end here as a message box, so they never escape
                    // the worker task. The finally block still runs after this.
                    ApplicationController.Instance.CheckAndInvokeAsync(() => MessageBox.Show(ex.Message));
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        // Only the newest load hides the ring. Without this check, an older load
                        // finishing early would hide the ring while the newer load is still
                        // running.
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        OlsAppointmentsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        private async Task GetOlsAppointment(int load)
        {

            // Swaps a non-null list for an empty one before the request, so rows from the previous
            // page are not shown while the new page loads. If the list is still null, it stays
            // null until a successful reply arrives.
            if(ViewModel.OlsAppointments != null)
            {
                ViewModel.OlsAppointments = new ObservableCollection<OlsAppointment>();
            }
            var api = ApplicationController.Instance.GetApi<AmIntegratedAppointmentRequestsApi>();
            var filterOption = AmIntegratedAppointmentRequestsApi.EventFilter.All;
            var appointmentsResults = await api.GetAppointmentRequests(ViewModel.PageNumber, filterOption, true, 100);
            // Drops the result of a load that a newer one has overtaken, and skips the flags
            // below.
            if (load != loadCount) return;
            // When the reply is not Ok, the list stays as it was left above: empty, or null before
            // any load has succeeded.
            if(appointmentsResults.Ok)
            {
                ViewModel.OlsAppointments = new ObservableCollection<OlsAppointment>(appointmentsResults.Data);
            }
            
            LoadingData = true;
            _dataLoaded = true;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Matches the PageNumber setter, which ignores values below 1. On page 1 nothing is
            // fetched.
            if (ViewModel.PageNumber > 1)
            {
                ViewModel.PageNumber--;
                GetOlsAppointmentBg();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // No upper limit is checked; the page shown is whatever the API returns for that
            // number.
            ViewModel.PageNumber++;
            GetOlsAppointmentBg();
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetOlsAppointmentBg();
        }



        private void ConfirmedToggleSwitch_OnIsCheckedChanged(object sender, EventArgs e)
        {

        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {

        }


        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Reuses the row handler with the button as sender. The button's DataContext is the
            // row's item, and the null event args are never read.
            DataGridRow_MouseUp(sender, null);
        }
        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A sender whose DataContext is not an OlsAppointment opens nothing.
            var appointment = ((FrameworkElement)sender).DataContext as OlsAppointment;
            if (appointment != null)
            {
                var detailWindow = new IntegratedOlsAppointmentDetailWindow();

                detailWindow.SetAppointment(appointment, "", true);
                // Owning the dialog by the main window lets CenterOwner place it over that window.
                // ShowDialog blocks until the dialog closes.
                detailWindow.Owner = ApplicationController.Instance.MainWindow as Window;
                detailWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                detailWindow.ShowDialog();
            }
        }

        private void OlsAppointmentsGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            System.Console.Write(e.ToString());
        }

        /// <summary>
        /// View model bound as the control's DataContext. It raises PropertyChanged for its own
        /// setters and for the controller changes it subscribes to in its constructor.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {

            private DateTime _currentDateTime = DateTime.Today;
            private ObservableCollection<OlsAppointment> _olsAppointments;
            int _pageNumber=1;

            public Vm()
            {
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }
            public string Title {
                get {
                    return "Online Scheduled Appointments";
                }
                  }

            /// <summary>
            /// Default background of the list control header
            /// </summary>
            public object DefaultHeadBackground { get; set; }

            public object HeadBackground
            {
                get
                {
                    // Only the date part is compared, so any time on today's date gives the orange
                    // header.
                    if (_currentDateTime.Date == DateTime.Today)
                    {
                        return System.Windows.Media.Brushes.Orange;
                    }
                    else
                    {
                        return DefaultHeadBackground;
                    }
                }
            }

            public DateTime CurrentDateTime
            {
                get { return _currentDateTime; }
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged("CurrentDateTime");
                    // LabelA and LabelB are computed from CurrentDateTime, so they are announced
                    // together with it.
                    OnPropertyChanged("LabelA");
                    OnPropertyChanged("LabelB");
                }
            }

            public int PageNumber
            {
                get {
                    return _pageNumber;
                }
                set {
                    // Values below 1 are ignored without a notification, so the page number is
                    // always at least 1.
                    if(value >= 1)
                    {
                        _pageNumber = value;
                        OnPropertyChanged("PageNumber");
                        // BtnPreviousEnable is derived from the page number, so bindings must hear
                        // about it whenever the page changes.
                        OnPropertyChanged("BtnPreviousEnable");
                    }
                }
            }

            public bool BtnPreviousEnable => _pageNumber>1;


            public Visibility IsPatientVisible {
                get
                {
                    // Visible only in the "VET" market; AreActionsVisible below is the opposite.
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }


            }
            public string ClientLabel {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    // Uses the controller's "patient" label when present, otherwise "Client".
                    return labels.ContainsKey("patient") ? (string)labels["patient"] : "Client";
                }


            }
            public Visibility AreActionsVisible
            {
                get
                {
                    return ApplicationController.Instance.Market != "VET" ? Visibility.Visible : Visibility.Collapsed;
                }


            }
            public Visibility IsAppointmentVisible {
                get {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }


            }


            /// <summary>
            /// Translates the controller's property names into the view model properties that
            /// depend on them, so bindings refresh.
            /// </summary>
            private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
            {
                if (propertyname == "Labels")
                {
                    OnPropertyChanged("ClientLabel");
                }
                if (propertyname == "Market")
                {
                    OnPropertyChanged("IsPatientVisible");
                    OnPropertyChanged("AreActionsVisible");
                    OnPropertyChanged("IsAppointmentVisible");
                }
            }

            public string LabelA
            {
                get { return GetLabelA(CurrentDateTime); }
            }
            public string LabelB
            {
                get { return GetLabelB(CurrentDateTime); }
            }

            public ObservableCollection<OlsAppointment> OlsAppointments
            {
                get
                {
                    return _olsAppointments;
                }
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
                    // Collapsed when the list is null or empty.
                    return _olsAppointments != null && _olsAppointments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public event FetchNextEventHandler FetchNext;

            protected void OnFetchNext()
            {
                if (FetchNext != null)
                { FetchNext(this, new EventArgs()); }
            }

            public AppointmentDto SelectedAppointment { get; set; }
            #region Implementation of INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
            }
            #endregion

            /// <summary>
            /// Whole-day difference from today. Example: 2 gives "in 2 days", -3 gives "3 days
            /// ago", and 5 or -6 give the day-of-week name.
            /// </summary>
            public string GetLabelA(DateTime date)
            {
                var daysDifference = (int)date.Date.Subtract(DateTime.Today).TotalDays;
                switch (daysDifference)
                {
                    case 0:
                        return "Today";
                    case 1:
                        return "Tomorrow";
                    case -1:
                        return "Yesterday";
                    default:
                        {
                            if (Math.Abs(daysDifference) > 3)
                            {
                                return date.DayOfWeek.ToString();
                            }
                            if (daysDifference > 0)
                            {
                                return string.Format("in {0} {1}", daysDifference, "day".Pluralize(daysDifference));
                            }
                            return string.Format("{0} {1} ago", Math.Abs(daysDifference), "day".Pluralize(daysDifference));
                        }
                }
            }
            public string GetLabelB(DateTime date)
            {
                var daysDifference = (int)date.Date.Subtract(DateTime.Today).TotalDays;
                // Integer division truncates toward zero. Example: 65 days gives 2 ("(in 2
                // months)") and -45 gives -1 ("(last month)").
                var monthDifference = daysDifference / 30;
                // Thirty days or more away uses months. From 4 to 29 days away uses days. Within 3
                // days, the weekday name is shown, with "last" for past dates.
                if (Math.Abs(daysDifference) > 29)
                {
                    //GetMonath
                    if (daysDifference > 0)
                    {
                        return string.Format("(in {0} {1})", monthDifference, "month".Pluralize(monthDifference));
                    }
                    if (monthDifference != -1)
                        return string.Format("({0} {1} ago)", Math.Abs(monthDifference), "month".Pluralize(monthDifference));
                    else
                        return "(last month)";
                }

                if (Math.Abs(daysDifference) > 3)
                {
                    //GetDays
                    if (daysDifference > 0)
                        return string.Format("(in {0} {1})", daysDifference, "day".Pluralize(daysDifference));
                    else
                        return string.Format("({0} {1} ago)", Math.Abs(daysDifference), "day".Pluralize(daysDifference));
                }

                if (daysDifference >= 0)
                {
                    return "(" + date.DayOfWeek.ToString() + ")";
                }
                else
                {
                    return "(last " + date.DayOfWeek.ToString() + ")";
                }
            }
        }

        public delegate void FetchNextEventHandler(object sender, EventArgs e);
    }
}
