/*
 * Shows the appointments for one chosen day in a grid, with a choice of all, confirmed-only or
 * unconfirmed-only rows and buttons to move between days. The control creates a Vm, makes it the
 * DataContext, and starts a fetch when it loads while visible and on each navigation or reload
 * click. Each fetch runs on a pool thread and gets a number from a shared counter. Its result and
 * the progress-ring reset are applied on the UI thread only if no newer fetch has started since.
 * The Vm wraps each new list in its default collection view with a filter driven by three show
 * flags. It also computes header labels and the header colour from the chosen day relative to
 * today.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Controls
{
    public partial class AppointmentConfirmationsListControl : UserControl
    {
        /// <summary>
        /// Bound as the control's DataContext. Derived properties (labels, header colour, filtered
        /// view) are recomputed on read, so every setter raises notifications for the derived names
        /// as well.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private bool _showConfirmedAppointments;
            private bool _showUnconfirmedAppointments;
            /// <summary>
            /// Starts at today's date at midnight, so the first load and both labels refer to
            /// today.
            /// </summary>
            private DateTime _currentDateTime = DateTime.Today;
            private ObservableCollection<AppointmentDto> _appointmentConfirmations;
            private ICollectionView _appointmentConfirmationsFiltered;
            /// <summary>
            /// At start only this flag is set, so every appointment passes the filter.
            /// </summary>
            private bool _showAllAppointments = true;

            public Vm()
            {
                // Lets ClientLabel and IsPatientVisible be re-read by bindings when the
                // application's labels or market change.
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }

            public object DefaultHeadBackground { get; set; }

            public object HeadBackground
            {
                // Today's page gets an orange header. Other days use DefaultHeadBackground, which
                // the control fills from a resource after construction.
                get { return (_currentDateTime.Date == DateTime.Today) ? Brushes.Orange : DefaultHeadBackground; }
            }

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            public bool ShowAllAppointments
            {
                get { return _showAllAppointments; }
                // Setting true clears the other two flags. Setting false falls back to
                // confirmed-only, so one flag is still set afterwards. Fields are written directly
                // rather than through the other setters, which is why all three names are notified
                // here. Refresh re-runs Filter on every item, and is skipped while no list has
                // been assigned.
                set
                {
                    _showAllAppointments = value;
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
                    AppointmentConfirmationsFiltered?.Refresh();
                }
            }

            public bool ShowConfirmedAppointments
            {
                get { return _showConfirmedAppointments; }
                // Setting false switches to unconfirmed-only rather than back to all. For example,
                // clearing this flag while it is set leaves only ShowUnconfirmedAppointments true.
                set
                {
                    _showConfirmedAppointments = value;
                    if (value)
                    {
                        _showAllAppointments = false;
                        _showUnconfirmedAppointments = false;
                    }
                    else
                    {
                        _showAllAppointments = false;
                        _showUnconfirmedAppointments = true;
                    }
                    OnPropertyChanged("ShowAllAppointments");
                    OnPropertyChanged("ShowConfirmedAppointments");
                    OnPropertyChanged("ShowUnconfirmedAppointments");
                    AppointmentConfirmationsFiltered?.Refresh();
                }
            }

            public bool ShowUnconfirmedAppointments
            {
                get { return _showUnconfirmedAppointments; }
                // Mirrors ShowConfirmedAppointments. Clearing this flag selects confirmed-only, so
                // setting either of these two to false picks the other one.
                set
                {
                    _showUnconfirmedAppointments = value;
                    if (value)
                    {
                        _showAllAppointments = false;
                        _showConfirmedAppointments = false;
                    }
                    else
                    {
                        _showAllAppointments = false;
                        _showConfirmedAppointments = true;
                    }
                    OnPropertyChanged("ShowAllAppointments");
                    OnPropertyChanged("ShowConfirmedAppointments");
                    OnPropertyChanged("ShowUnconfirmedAppointments");
                    AppointmentConfirmationsFiltered?.Refresh();
                }
            }

            public DateTime CurrentDateTime
            {
                get { return _currentDateTime; }
                // Only raises notifications, including for LabelA, LabelB and HeadBackground,
                // which are computed from this value. It does not fetch anything. The click
                // handlers start the load for the new day themselves.
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged("CurrentDateTime");
                    OnPropertyChanged("LabelA");
                    OnPropertyChanged("LabelB");
                    OnPropertyChanged("HeadBackground");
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

            public ObservableCollection<AppointmentDto> AppointmentConfirmations
            {
                get { return _appointmentConfirmations; }
                // A new non-null list gets its own filtered view. Assigning the same instance
                // again keeps the existing view, and null clears it. If building the view throws,
                // the error is written to the console and the list is still stored and announced.
                set
                {
                    try
                    {
                        if (value != null && value != _appointmentConfirmations)
                        {
                            // GetDefaultView returns the view WPF shares for this collection
                            // instance, so the filter set here also applies wherever that
                            // collection is bound directly.
                            var appointmentConfirmationsFiltered = CollectionViewSource.GetDefaultView(value);
                            appointmentConfirmationsFiltered.Filter = (appt) => Filter((AppointmentDto) appt);
                            _appointmentConfirmationsFiltered = appointmentConfirmationsFiltered;
                        }
                        else if (value == null)
                        {
                            _appointmentConfirmationsFiltered = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                    }

                    _appointmentConfirmations = value;
                    OnPropertyChanged("AppointmentConfirmations");
                    OnPropertyChanged("AppointmentConfirmationsFiltered");
                }
            }

            /// <summary>
            /// Checks the flags in the order all, confirmed, unconfirmed. The final false would
            /// hide every row, but the three setters always leave one flag set.
            /// </summary>
            private bool Filter(AppointmentDto appt)
            {
                if (_showAllAppointments)
                {
                    return true;
                }
                if (_showConfirmedAppointments)
                {
                    return appt.Confirmed;
                }
                if (_showUnconfirmedAppointments)
                {
                    return !appt.Confirmed;
                }
                return false;
            }

            public ICollectionView AppointmentConfirmationsFiltered
            {
                get { return _appointmentConfirmationsFiltered; }
            }

            public Visibility AppointmentListVisible
            {
                get
                {
                    // Collapsed for a null list as well as an empty one.
                    return (_appointmentConfirmations == null || _appointmentConfirmations.Count <= 0) ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            public Visibility IsPatientVisible
            {
                // The patient column or field is shown only when the application's market is
                // exactly "VET".
                get { return (ApplicationController.Instance.Market == "VET") ? Visibility.Visible : Visibility.Collapsed; }
            }

            public string ClientLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;
                    // Uses the application's "patient" label when it exists, and "Client"
                    // otherwise.
                    return (labels.ContainsKey("patient")) ? (string) labels["patient"] : "Client";
                }
            }

            public AppointmentDto SelectedAppointmentConfirmation { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Counts whole calendar days from today, with the time of day dropped. For example, if
            /// the date is two days ahead, days is 2 and the result is "in 2 " followed by "day"
            /// passed through Pluralize. If it is five days back, |−5| &gt; 3, so the result is
            /// "for " plus the weekday name.
            /// </summary>
            public string GetLabelA(DateTime date)
            {
                var span = date.Date.Subtract(DateTime.Today);
                var days = (int) span.TotalDays;
                switch (days)
                {
                    case 0:
                        return "for Today";
                    case 1:
                        return "for Tomorrow";
                    case -1:
                        return "Yesterday";
                }
                if (Math.Abs(days) > 3)
                {
                    return "for " + date.DayOfWeek;
                }
                // This line is reached only for days of −3, −2, 2 or 3. The values 0 and ±1 are
                // handled by the switch, and larger gaps by the weekday branch.
                return days <= 0 ? String.Format("{0} {1} ago", Math.Abs(days), "day".Pluralize(days)) : String.Format("in {0} {1}", days, "day".Pluralize(days));
            }

            /// <summary>
            /// This handler only re-raises the Vm property names that depend on the changed
            /// application property.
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
                }
            }

            /// <summary>
            /// months uses integer division, which truncates toward zero. For example, 45 days
            /// ahead gives months 1 and "(in 1 …)". 45 days back gives −1 and "(last month)". 75
            /// days back gives −2 and "(2 … ago)". Exactly 30 days back already counts as "(last
            /// month)".
            /// </summary>
            public string GetLabelB(DateTime date)
            {
                var span = date.Date.Subtract(DateTime.Today);
                var days = (int) span.TotalDays;
                var months = days/30;
                if (Math.Abs(days) > 29)
                {
                    if (days > 0)
                    {
                        return String.Format("(in {0} {1})", months, "month".Pluralize(months));
                    }
                    else if (Math.Abs(months) == 1)
                    {
                        return "(last month)";
                    }
                    else
                    {
                        return String.Format("({0} {1} ago)", Math.Abs(months), "month".Pluralize(months));
                    }
                }
                if (Math.Abs(days) > 3)
                {
                    return days <= 0 ? String.Format("({0} {1} ago)", Math.Abs(days), "day".Pluralize(days)) : String.Format("(in {0} {1})", days, "day".Pluralize(days));
                }
                // Within three days either way the weekday is shown. One day back gives "(last
                // <weekday>)" while LabelA says "Yesterday".
                return (days >= 0) ? "(" + date.DayOfWeek + ")" : "(last " + date.DayOfWeek + ")";
            }
        }

        private bool _dataLoaded;
        /// <summary>
        /// Passed as the confirmed argument of every load started from this control.
        /// </summary>
        private bool _showingConfirmed;

        public AppointmentConfirmationsListControl()
        {
            // InitializeComponent must run first, because FindResource and the progress ring and
            // grid fields depend on the loaded XAML.
            InitializeComponent();
            ViewModel = new Vm();
            DataContext = ViewModel;
            LoadingData = false;
            _showingConfirmed = true;
            Loaded += AppointmentConfirmationsListControl_Loaded;
            // FindResource throws if no resource with this key can be reached, so the key must
            // exist in the control's or application's resources.
            ViewModel.DefaultHeadBackground = FindResource("AccentBaseColorBrush");
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            // Redraws the background whenever the application's market changes, so the image
            // matches the new market.
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Builds a half-transparent image inside a clipping grid and uses it as a stretched
        /// VisualBrush. The −10 margin makes the image overhang the grid, and ClipToBounds trims
        /// the overhang. The work goes through CheckAndInvoke, the same helper the loading code
        /// uses to reach the UI thread.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                var backgroundBrush = new VisualBrush {Stretch = Stretch.UniformToFill};
                var grid = new Grid {ClipToBounds = true};
                var img = new Image {Margin = new Thickness(-10), Opacity = 0.5};
                // new Uri(string) with no UriKind rejects relative paths, so BuildImagePath must
                // produce an absolute URI string.
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);
                backgroundBrush.Visual = grid;
                Background = backgroundBrush;
            });
        }

        public Vm ViewModel { get; set; }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetAppointmentConfirmationsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime, _showingConfirmed);
        }

        private void AppointmentConfirmationsListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control enters the visual tree. When the control is
            // hidden at that moment, no fetch starts here.
            if (IsVisible)
            {
                GetAppointmentConfirmationsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime, _showingConfirmed);
            }
        }

        public bool LoadingData { get; set; }

        /// <summary>
        /// Numbers each load. It is incremented by GetAppointmentConfirmationsBg from UI event
        /// handlers, and compared inside the UI-thread callbacks. For example, two quick clicks on
        /// Next start loads 1 and 2. If load 1 finishes last, its list and its ring reset are both
        /// skipped because load ≠ loadCount.
        /// </summary>
        private int loadCount;

        /// <summary>
        /// The ring is switched on here, on the calling thread, before the fetch moves to a pool
        /// thread. The ring and grid are then updated back through CheckAndInvokeAsync, unless a
        /// newer load has started. The grid stays collapsed until the first load finishes.
        /// </summary>
        private void GetAppointmentConfirmationsBg(DateTime @from, DateTime to, bool confirmed)
        {
            ControlProgressRing.IsActive = true;
            var load = ++loadCount;
            Task.Run(async () =>
            {
                try
                {
                    await GetAppointmentConfirmations(@from, to, confirmed, load);
                }
                catch (Exception e)
                {
                    // An error is reported asynchronously in a message box. The finally block
                    // still runs, so the ring can stop and the grid appear after a failed load.
                    ApplicationController.Instance.CheckAndInvokeAsync(() => MessageBox.Show(e.Message, "Error loading appointments", MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        AppointmentConfirmationsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        /// <summary>
        /// The list is assigned on the UI thread, where its collection view is made and bound.
        /// </summary>
        private async Task GetAppointmentConfirmations(DateTime from, DateTime to, bool confirmed, int load)
        {
            // Replacing a non-null list with an empty one blanks the previous day's rows while the
            // fetch is in flight. This also goes through the setter, so a fresh view is built.
            if (ViewModel.AppointmentConfirmations != null)
            {
                ApplicationController.Instance.CheckAndInvoke(() => ViewModel.AppointmentConfirmations = new ObservableCollection<AppointmentDto>());
            }
            var result = await ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetSchedulesFast(from, to, true);
            // When the request fails, the list stays empty, or null on the first load. A newer
            // load's result is the one shown.
            if (result.Ok)
            {
                // The collection is built on the pool thread. Only the assignment, which creates
                // the collection view and raises PropertyChanged, is handed to the UI thread.
                var collection = new ObservableCollection<AppointmentDto>(result.Data);
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    if (load == loadCount)
                        ViewModel.AppointmentConfirmations = collection;
                });
            }
            // These flags are set whether or not the request succeeded. An exception from the
            // await skips them.
            LoadingData = true;
            _dataLoaded = true;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // The date is changed before the fetch starts, so the labels and header colour update
            // at once while the new day loads.
            ViewModel.CurrentDateTime = ViewModel.CurrentDateTime.AddDays(-1);
            GetAppointmentConfirmationsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime, _showingConfirmed);
        }

        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentDateTime = DateTime.Today;
            // Today resets both the shown date and the loaded range, whatever day was being
            // viewed.
            GetAppointmentConfirmationsBg(DateTime.Today, DateTime.Today, _showingConfirmed);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentDateTime = ViewModel.CurrentDateTime.AddDays(1);
            GetAppointmentConfirmationsBg(ViewModel.CurrentDateTime, ViewModel.CurrentDateTime, _showingConfirmed);
        }

        private void ConfirmedToggleSwitch_OnIsCheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clicks are ignored while the main window's flyout is open. Otherwise the patient request
        /// is started without awaiting it, and the pending task is handed to ShowPrepareAction
        /// together with the appointment Id.
        /// </summary>
        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as IMainWindow;
            if (mainWindow != null && mainWindow.FlyoutIsOpen())
            {
                return;
            }
            // A row's DataContext is its item, so this yields the clicked appointment. Any other
            // context gives null and nothing happens.
            var appointment = (sender as FrameworkElement).DataContext as AppointmentDto;
            if (appointment != null)
            {
                var patientRequest = ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(appointment.PersonId, false);
                mainWindow?.ShowPrepareAction(patientRequest, appointment.Id);
            }
        }
    }
}
