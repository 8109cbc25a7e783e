/*
 * Shows as a main-window tab the recalls (reminders) due on one selected day, fetched from the
 * appointments API when the control loads or the day changes. Each fetch runs on a background task
 * and takes a number from loadCount, so only the newest fetch fills the grid or stops the progress
 * ring. The control and its nested Vm listen to ApplicationController property events to refresh
 * the tooltip, background and labels when Labels or Market change. Clicking a row asks the main
 * window to prepare an action for that recall's patient.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Local;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for RecallsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = UILocation.MainTabControl)]
    public partial class RecallsControl : UserControl, ITabView, INotifyPropertyChanged
    {

        private bool dataLoaded = false;

        /// <summary>
        /// Counts the fetches started. Each fetch keeps its own number, and a completion whose
        /// number no longer equals loadCount is treated as stale.
        /// </summary>
        private int loadCount;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon => PackIconMaterialKind.ArchiveClockOutline;

        public string ViewId => "Reminders";
        private string _tabToolTip = "Reminders";
        /// <summary>
        /// Starts as "Reminders" and takes the "reminders" label when one exists. The setter raises
        /// no notification, so each assignment is followed by an explicit OnPropertyChanged.
        /// </summary>
        public string TabToolTip
        {
            get => _tabToolTip;
            set => _tabToolTip = value;
        }

        public int PreferedPosition => 3;

        public event PropertyChangedEventHandler PropertyChanged;

        public Vm ViewModel { set; get; }
        /// <summary>
        /// False from construction; set to true once the current fetch has handled its response. It
        /// raises no change notification.
        /// </summary>
        public bool LoadingData { get; set; }

        public RecallsControl()
        {
            InitializeComponent();
            ViewModel = new Vm();
            this.DataContext = ViewModel;

            this.Loaded += RecallsControl_Loaded;

            LoadingData = false;

            // Runs after InitializeComponent so the XAML resources can be found; FindResource
            // throws if the key is not found.
            ViewModel.DefaultHeadBackground = FindResource("AccentBaseColorBrush");

            var labels = ApplicationController.Instance.Labels;
            if (labels.ContainsKey("reminders"))
            {
                TabToolTip = (string) labels["reminders"];
                OnPropertyChanged(nameof(TabToolTip));
            }


            // The background is built here once and rebuilt by the handler below whenever Market
            // changes.
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == nameof(ApplicationController.Instance.Market))
            {
                this.SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
            else if (propertyname == nameof(ApplicationController.Instance.Labels))
            {
                var labels = ApplicationController.Instance.Labels;
                if (labels.ContainsKey("reminders"))
                {
                    TabToolTip = (string) labels["reminders"];
                    OnPropertyChanged(nameof(TabToolTip));
                }
            }
        }


        /// <summary>
        /// Builds a VisualBrush from a clipped Grid that holds the image at half opacity. The -10
        /// margin lets the image overhang the grid on every side and ClipToBounds trims it off,
        /// while UniformToFill covers the control and keeps the aspect ratio.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    VisualBrush backgroundBrush = new VisualBrush()
                    {
                        Stretch = Stretch.UniformToFill
                    };

                    Grid canvasPattern = new Grid()
                    {
                        ClipToBounds = true
                    };

                    System.Windows.Controls.Image backgroundImage = new System.Windows.Controls.Image()
                    {
                        Margin = new Thickness(-10),
                        Opacity = 0.5
                    };
                    backgroundImage.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));

                    canvasPattern.Children.Add(backgroundImage);

                    backgroundBrush.Visual = canvasPattern;

                    this.Background = backgroundBrush;
                }
            );
        }

        private void RecallsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is re-attached, so each
            // visible load starts a fresh fetch for the current day.
            if (IsVisible)
            {
                GetRecallsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime);
            }
        }

        /// <summary>
        /// Only the from date goes into the API request; every caller passes the same day for both
        /// from and to.
        /// </summary>
        private void GetRecallsBg(DateTime from, DateTime to)
        {
            var load = ++loadCount;
            // Turned off in the finally, so the ring stops and the grid shows even when the fetch
            // throws, unless a newer fetch has started.
            ControlProgressRing.IsActive = true;

            // The fetch runs on a thread-pool task. The error box and the final UI changes are
            // sent through CheckAndInvokeAsync.
            Task.Run(async () =>
            {
                try
                {
                    await GetRecalls(from, to, load);
                }
                catch (Exception ex)
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        MessageBox.Show($"Something went wrong. {ex.Message}", "Error loading reminders", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        // Example: pressing Next twice starts loads 1 and 2. If load 1 finishes
                        // last, 1 != 2, so it leaves the ring and the grid to load 2.
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        RecallsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        private async Task GetRecalls(DateTime from, DateTime to, int load)
        {
            // An existing list is swapped for an empty one so the previous day's rows vanish while
            // loading; on the first fetch Recalls stays null. This runs before the await, so stale
            // fetches do it too.
            if (ViewModel.Recalls != null)
            {
                ViewModel.Recalls = new ObservableCollection<RecallsDto>();
            }

            var appointmentsApi = ApplicationController.Instance.GetApi<AmAppointmentsApi>();

            var apiResp = await appointmentsApi.GetListOfRecallsAsync(from, true);
            // A newer fetch has started since; its day fills the grid.
            if (load != loadCount) return;

            if (apiResp.Ok)
            {
                // Rows are sorted by ascending DueDate. A response that is not Ok leaves the
                // emptied list, or null, in place.
                ViewModel.Recalls = new ObservableCollection<RecallsDto>(apiResp.Data.OrderBy(a => a.DueDate));
            }

            LoadingData = true;
            dataLoaded = true;
        }


        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetRecallsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime);
        }


        /// <summary>
        /// The date is shifted first, so the labels and header update at once and the fetch reads
        /// the new day.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentDateTime = ViewModel.CurrentDateTime.AddDays(-1);
            GetRecallsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime);
        }

        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            // Resets to midnight today, the same as the Vm default, so HeadBackground turns
            // orange.
            ViewModel.CurrentDateTime = DateTime.Today;
            GetRecallsBg(DateTime.Today, DateTime.Today);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentDateTime = ViewModel.CurrentDateTime.AddDays(1);
            GetRecallsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime);
        }


        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as IMainWindow;
            if (mainWindow != null && mainWindow.FlyoutIsOpen())
            {
                return;
            }

            // Clicks are ignored while a flyout is open or when the row is not bound to a
            // RecallsDto.
            if (!(((FrameworkElement) sender).DataContext is RecallsDto dto))
            {
                return;
            }

            // The patient request starts here, and its task goes unawaited to ShowPrepareAction,
            // possibly still running.
            var patientResponseTask = ApplicationController.Instance
                .GetApi<AmProviderServicesApi>()
                .GetPatientAsync(dto.PatientId, false);
            if (mainWindow != null)
            {
                mainWindow.ShowPrepareAction(patientResponseTask, null);
            }
        }


        /// <summary>
        /// Holds the viewed day, its labels and header brush, and the fetched recalls. Derived
        /// properties are computed on each read, so the setters raise notifications for every
        /// property that depends on them.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private ObservableCollection<RecallsDto> _recalls;

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            public object DefaultHeadBackground { get; set; }


            public object HeadBackground
            {
                // Orange when the viewed day is today; otherwise the accent brush the control
                // stores in DefaultHeadBackground.
                get { return _currentDateTime.Date == DateTime.Today ? Brushes.Orange : DefaultHeadBackground; }
            }


            private DateTime _currentDateTime = DateTime.Today;

            public DateTime CurrentDateTime
            {
                get => _currentDateTime;
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged(nameof(CurrentDateTime));
                    OnPropertyChanged(nameof(LabelA));
                    OnPropertyChanged(nameof(LabelB));
                    OnPropertyChanged(nameof(HeadBackground));
                }
            }

            public string LabelA => GetLabelA(CurrentDateTime);

            public string LabelB => GetLabelB(CurrentDateTime);


            public ObservableCollection<RecallsDto> Recalls
            {
                get => _recalls;
                set
                {
                    _recalls = value;
                    OnPropertyChanged(nameof(Recalls));
                }
            }

            public Visibility RecallsListVisible
            {
                // Collapsed for a null list and for an empty one.
                get { return (_recalls == null || _recalls.Count == 0) ? Visibility.Collapsed : Visibility.Visible; }
            }

            public RecallsDto SelectedRecall { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public Vm()
            {
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }

            private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
            {
                if (propertyname == nameof(ApplicationController.Instance.Labels))
                {
                    OnPropertyChanged(nameof(ClientLabel));
                    OnPropertyChanged(nameof(RemindersLabel));
                }
                else if (propertyname == nameof(ApplicationController.Instance.Market))
                {
                    OnPropertyChanged(nameof(IsPatientVisible));
                }
            }

            public string RemindersLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    return labels.ContainsKey("reminders") ? (string) labels["reminders"] : "Reminders";
                }
            }

            public string GetLabelA(DateTime date)
            {
                // days is the whole-day offset from today, positive for the future; both sides are
                // taken at midnight, so the time of day does not count.
                var dateDiff = date.Date.Subtract(DateTime.Today);
                var days = (int) dateDiff.TotalDays;
                switch (days)
                {
                    case 0:
                        return "Today";
                    case 1:
                        return "Tomorrow";
                    case -1:
                        return "Yesterday";
                    default:
                        // Example: 5 or -7 give the weekday name; 2 gives "in 2 " with
                        // "day".Pluralize(2); -3 gives "3 " with Pluralize(-3) and "ago".
                        if (Math.Abs(days) > 3)
                        {
                            return date.DayOfWeek.ToString();
                        }

                        return days > 0 ? $"in {days} {"day".Pluralize(days)}" : $"{Math.Abs(days)} {"day".Pluralize(days)} ago";
                }
            }

            public string GetLabelB(DateTime date)
            {
                var dateDiff = date.Date.Subtract(DateTime.Today);
                var days = (int) dateDiff.TotalDays;
                // Integer division truncates toward zero, so 45 gives 1 and -35 gives -1; the
                // branch below needs at least 30 days, so months is never 0 there.
                var months = days / 30;
                if (Math.Abs(days) > 29)
                {
                    // Example: -35 days gives months -1 and "(last month)"; -65 gives months -2
                    // and the "(2 … ago)" form.
                    return days > 0
                        ? $"(in {months} {"month".Pluralize(months)})"
                        : months == -1 ? "(last month)" : $"({Math.Abs(months)} {"month".Pluralize(months)} ago)";
                }

                // Offsets of 4 to 29 days show a day count. Offsets from -3 to 3 show the weekday,
                // with "last" before it for past days.
                if (Math.Abs(days) > 3)
                {
                    return days > 0 ? $"(in {days} {"day".Pluralize(days)})" : $"({Math.Abs(days)} {"day".Pluralize(days)} ago)";
                }

                return days >= 0 ? "(" + date.DayOfWeek.ToString() + ")" : "(last " + date.DayOfWeek.ToString() + ")";
            }

            /// <summary>
            /// Visible only when Market equals "VET" exactly.
            /// </summary>
            public Visibility IsPatientVisible => ApplicationController.Instance.Market == "VET" ? Visibility.Visible : Visibility.Collapsed;

            public string ClientLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    return labels.ContainsKey("patient") ? (string) labels["patient"] : "Client";
                }
            }
        }

        /// <summary>
        /// Pairs a date with its recalls. HeaderText derives from SearchDate and is announced again
        /// when either property changes.
        /// </summary>
        public class SearchResult : INotifyPropertyChanged
        {
            private DateTime? searchDate;
            private ObservableCollection<RecallsDto> recalls;

            public DateTime? SearchDate
            {
                get { return searchDate; }
                set
                {
                    searchDate = value;
                    OnPropertyChanged("SearchDate");
                    OnPropertyChanged(nameof(HeaderText));
                }
            }


            public ObservableCollection<RecallsDto> Recalls
            {
                get { return recalls; }
                set
                {
                    recalls = value;
                    OnPropertyChanged("Recalls");
                    OnPropertyChanged(nameof(HeaderText));
                }
            }


            /// <summary>
            /// In a .NET custom format string "/" stands for the culture's date separator, so the
            /// output may not use slashes; a null date gives an empty string.
            /// </summary>
            public string HeaderText => SearchDate == null ? "" : SearchDate.Value.ToString("yyyy/MM/dd");


            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
