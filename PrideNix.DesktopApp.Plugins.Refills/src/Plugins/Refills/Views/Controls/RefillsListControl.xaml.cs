/*
 * Shows a paged list of refill requests, with its view model nested inside. A load can start on
 * Loaded (when the control is visible), on the view model's FetchNext event, on the previous, next
 * and reload buttons, or after a detail dialog returns true. Every load goes through GetRefillsBg,
 * which numbers the load, starts the progress ring and fetches on a pool thread, so that only the
 * newest load sets the fetched page and stops the ring. The view model holds the page number, kept
 * at 1 or more, and the refills collection. It also holds labels and visibility flags derived from
 * the date and from the application's market and labels, and raises PropertyChanged for each of
 * them when its source changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views.Converters;
using PrideNix.DesktopApp.Plugins.Refills.Api;
using PrideNix.DesktopApp.Plugins.Refills.Models;
using PrideNix.DesktopApp.Views;
using System.Windows.Media.Imaging;
using Task = System.Threading.Tasks.Task;

namespace PrideNix.DesktopApp.Plugins.Refills.Views.Controls
{
    /// <summary>
    /// Interaction logic for RefillsListControl.xaml
    /// </summary>
    public partial class RefillsListControl
    {
        /// <summary>
        /// Set true by GetRefills once a current load finishes, whatever the response.
        /// </summary>
        private bool _dataLoaded;
        private bool _showingConfirmed;

        public bool LoadingData { get; set; }

        public delegate void FetchNextEventHandler(object sender, EventArgs e);
		
        public RefillsListControl()
        {
            InitializeComponent();
            ViewModel = new Vm {};
            DataContext = ViewModel;
            LoadingData = false;
            _showingConfirmed = true;
            Loaded += RefillsListControl_Loaded;

            // FindResource throws if the accent brush is missing. That brush becomes the header
            // colour for any date other than today.
            ViewModel.DefaultHeadBackground = FindResource("AccentBaseColorBrush");
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);

            // The background path depends on the market, so a market change rebuilds the
            // background.
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;

            ViewModel.FetchNext += ViewModel_FetchNext;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// The image sits in a clipping grid inside a VisualBrush. The -10 margin pushes it 10
        /// units past each edge of the grid, which crops it away, and UniformToFill scales the
        /// brush over the control at half opacity. The work runs through CheckAndInvoke because the
        /// method is also called from the application property event.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>{
                var vb = new VisualBrush {Stretch = Stretch.UniformToFill};
                var grid = new Grid {ClipToBounds = true};
                var img = new System.Windows.Controls.Image{Margin = new Thickness(-10), Opacity = 0.5};
                // new Uri(string) throws UriFormatException unless the built path is absolute.
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);
                vb.Visual = grid;
                Background = vb;
            });
        }
        public Vm ViewModel { get; set; }

        void ViewModel_FetchNext(object sender, EventArgs e)
        {
            GetRefillsBg();
        }

        private void RefillsListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A control that is hidden when Loaded fires stays empty until a button or FetchNext
            // starts a load.
            if (this.IsVisible)
            {
                GetRefillsBg();
            }
        }

        /// <summary>
        /// Sequence number of the newest load. Example: Next clicked twice quickly gives loads 1
        /// and 2. When load 1's response arrives, loadCount is already 2, so that response is
        /// dropped and only load 2 fills the list and stops the ring.
        /// </summary>
        private int loadCount;

        /// <summary>
        /// Starts the ring on the UI thread, then fetches on a pool thread. The finally block stops
        /// the ring even when the request throws, unless a newer load has started, and marshals
        /// back because the ring and grid are UI elements.
        /// </summary>
        private void GetRefillsBg()
        {
            ControlProgressRing.IsActive = true;
            var load = ++loadCount;

            // The task is discarded, so an exception from GetRefills is caught here and shown in a
            // message box.
            _ = Task.Run(async () => {
                try
                {
                    await GetRefills(load);
                }
                catch (Exception ex)
                {
                    // The message box is marshalled through CheckAndInvokeAsync, and only
                    // ex.Message is shown.
                    ApplicationController.Instance.CheckAndInvokeAsync(() => MessageBox.Show(ex.Message, "Error loading refills", MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        RefillsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        private async Task GetRefills(int load)
        {
            // A non-null collection is replaced by an empty one before the request, so the grid
            // clears while the page loads; a null collection stays null until a successful
            // response.
            if (ViewModel.Refills != null)
            {
                ViewModel.Refills = new ObservableCollection<Refill>();
            }

            // PageNumber is read when the request starts, so a page change during the request only
            // takes effect through the load that the change itself starts.
            var getRefillsResponse = await ApplicationController.Instance.GetApi<RefillsApi>().GetRefills(ViewModel.PageNumber);
            // A newer load has started since; its page is the one shown.
            if (load != loadCount) return;

            // On a response with Ok false the cleared list stays empty and no error is shown; only
            // exceptions reach the message box.
            if (getRefillsResponse.Ok)
            {
                ViewModel.Refills = new ObservableCollection<Refill>(getRefillsResponse.Data);
            }

            LoadingData = true;
            _dataLoaded = true;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {

            // Previous on page 1 neither changes the page nor reloads.
            if (ViewModel.PageNumber > 1)
            {
                ViewModel.PageNumber -= 1;

                GetRefillsBg();
            }

        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Next always increments the page and reloads, whatever the API returned for the
            // current page.
            ViewModel.PageNumber += 1;

            GetRefillsBg();
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetRefillsBg();
        }

        private void ConfirmedToggleSwitch_OnIsCheckedChanged(object sender, EventArgs e)
        {
            
        }

        private async void btnConfirm_Click(object sender, EventArgs e)
        {
            var refill = (sender as FrameworkElement).DataContext as Refill;

            var applicationController = ApplicationController.Instance;

            var refillsApi = applicationController.GetApi<RefillsApi>();
            var machineName = applicationController.MachineName;
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // The button is passed on as sender; the row handler reads the Refill from its
            // DataContext and never reads the null event args.
            DataGridRow_MouseUp(sender, null);
        }

        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is not a Refill, the as-cast gives null and no window opens.
            var refill = (sender as FrameworkElement).DataContext as Refill;

            if (refill != null)
            {
                var wnd = new RefillsDetailWindow();
                wnd.SetRefill(refill);
                wnd.Owner = ApplicationController.Instance.MainWindow as Window;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the window closes. A true result reloads the current
                // page, and false or null leaves the list as it is.
                var dlgRes = wnd.ShowDialog();

                if (dlgRes == true)
                {
                    GetRefillsBg();
                }
            }
        }

        private void RefillsGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            // Validation errors from the grid are only written to the console.
            Console.Write(e.ToString());
        }

        /// <summary>
        /// Binding source for the control. The computed properties store no value of their own, so
        /// each one is refreshed by raising its name from the setter or application event it
        /// depends on.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private ObservableCollection<Refill> _refills;

            public object DefaultHeadBackground { get; set; }
            public object HeadBackground
            {
                get
                {
                    // Orange when CurrentDateTime falls on today, otherwise the accent brush set
                    // by the control's constructor.
                    return _currentDateTime.Date == DateTime.Today ? Brushes.Orange : DefaultHeadBackground;
                }

            }

            public event FetchNextEventHandler FetchNext;

            /// <summary>
            /// Raises FetchNext, which the control handles by starting a load.
            /// </summary>
            protected void OnFetchNext()
            {
                if (FetchNext != null)
                {
                    FetchNext(this, new EventArgs());
                }
            }

            /// <summary>
            /// Defaults to today, so LabelA starts as Today and HeadBackground starts as orange.
            /// </summary>
            private DateTime _currentDateTime = DateTime.Today;

            public DateTime CurrentDateTime
            {
                get { return _currentDateTime; }
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged("CurrentDateTime");
                    // The labels and HeadBackground are derived from the date, so they must be raised
                    // here too.
                    OnPropertyChanged("LabelA");
                    OnPropertyChanged("LabelB");
                    OnPropertyChanged("HeadBackground");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged;

                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }


            /// <summary>
            /// The VET market shows the patient and appointment parts and hides the actions; every
            /// other market does the reverse.
            /// </summary>
            public Visibility IsPatientVisible
            {
                get
                {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public string ClientLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    // Labels maps keys to objects, so the patient entry is cast to string; without
                    // that key the label is Client.
                    return labels.ContainsKey("patient") ? (string)labels["patient"] : "Client";
                }
            }

            public Visibility AreActionsVisible
            {
                get
                {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            public Visibility IsAppointmentVisible
            {
                get
                {
                    return ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Vm()
            {
                // Subscribing here lets Labels and Market changes raise the properties that depend
                // on them.
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }

            public string Title
            {
                get { return "Refills"; }
            }

            public string LabelA
            {
                get { return GetLabelA(CurrentDateTime); }
            }

            public string LabelB
            {
                get { return GetLabelB(CurrentDateTime); }
            }

            public ObservableCollection<Refill> Refills
            {
                get { return _refills; }
                set
                {
                    _refills = value;
                    OnPropertyChanged("Refills");
                }
            }

            private int _pageNumber = 1;
            public int PageNumber
            {
                get { return _pageNumber; }
                set
                {
                    // A value below 1 is dropped and raises nothing. BtnPreviousEnable is raised
                    // as well because it is derived from the page.
                    if (value >= 1)
                    {
                        _pageNumber = value;
                        OnPropertyChanged("PageNumber");
                        OnPropertyChanged("BtnPreviousEnable");
                    }
                }
            }

            public bool BtnPreviousEnable
            {
                get{ return _pageNumber > 1;}
            }

            public Visibility RefillsListVisible
            {
                get
                {
                    // Collapsed for a null collection and for an empty one.
                    return _refills != null && _refills.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
            {
                if (propertyname == "Labels")
                {
                    OnPropertyChanged("ClientLabel");
                }

                else if (propertyname == "Market")
                {
                    OnPropertyChanged("IsPatientVisible");
                    OnPropertyChanged("AreActionsVisible");
                    OnPropertyChanged("IsAppointmentVisible");
                }
            }

            /// <summary>
            /// Words for the day difference between the date and today: 0, 1 and -1 get names, a
            /// difference of up to 3 days either way gets a count, and anything further gets the
            /// weekday. Example: two days back gives days = -2 and "2 days ago"; five days ahead
            /// gives that date's weekday name.
            /// </summary>
            public string GetLabelA(DateTime date)
            {
                var ds = date.Date.Subtract(DateTime.Today);

                // Both dates are at midnight, so TotalDays is a whole number and the cast loses
                // nothing.
                var days = (int)ds.TotalDays;

                switch (days)
                {
                    case 0:
                        return "Today";
                    case 1:
                        return "Tomorrow";
                    case -1:
                        return "Yesterday";

                    default:
                        if (Math.Abs(days) > 3) return date.DayOfWeek.ToString();
                        return days <= 0 ? $"{Math.Abs(days)} {"day".Pluralize(days)} ago" : $"in {days} {"day".Pluralize(days)}";
                }
            }

            public string GetLabelB(DateTime date)
            {
                var ds = date.Date.Subtract(DateTime.Today);

                var days = (int)ds.TotalDays;

                // Integer division truncates toward zero: 45 days gives 1 month, -45 gives -1
                // (last month), and -60 gives -2 (2 months ago).
                var months = days/30;

                // More than 29 days away counts months, 4 to 29 days counts days, and within 3
                // days gives the weekday, with "last" before it for past dates. Example: 2 days
                // back on a Monday gives "(last Monday)", while today gives its own weekday.
                if (Math.Abs(days) > 29)
                {
                    if (days > 0)
                        return $"(in {months} {"month".Pluralize(months)})";
                    return months != -1 ? $"({Math.Abs(months)} {"month".Pluralize(months)} ago)" : $"(last month)";
                }

                if (Math.Abs(days) > 3) return days <= 0 ? $"({Math.Abs(days)} {"day".Pluralize(days)} ago)" : $"(in {days} {"day".Pluralize(days)})";
                if (days >= 0) return $"({date.DayOfWeek})";
                return "(last " + date.DayOfWeek + ")";
            }
        }
    }
    
}
