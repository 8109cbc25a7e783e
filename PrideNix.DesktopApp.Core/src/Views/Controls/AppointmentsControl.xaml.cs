/*
 * Shows a paged appointment schedule in three side-by-side columns, each holding one or two days.
 * A button or the first Loaded event calls GetAppointmentsBg, which bumps loadCount, clears the
 * columns and runs GetAppointments on a worker thread. GetAppointments asks the API for six days
 * forward or back, groups the results by date and walks them day by day, passing each column
 * change through ApplicationController.Instance.CheckAndInvoke. Every posted change and the
 * progress-ring reset compare their captured load number with loadCount, so only the newest load
 * updates the UI. PageStartDate and PageEndDate read the shown dates back out to pick where the
 * next page starts.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for AppointmentsControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class AppointmentsControl : UserControl, ITabView, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged; CallerMemberName fills in the calling member's name when no name
        /// is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Icon, ViewId, TabToolTip and PreferedPosition are fixed values this control supplies as
        /// an ITabView.
        /// </summary>
        public MahApps.Metro.IconPacks.PackIconMaterialKind Icon => MahApps.Metro.IconPacks.PackIconMaterialKind.Calendar;

        public string ViewId => "Appointments";

        public string TabToolTip => "Schedule";
        public int PreferedPosition => 1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Scans the columns left to right and returns the first date of the first non-empty one.
        /// It returns null when all three are empty, as they are right after GetAppointmentsBg
        /// clears them. It relies on dates holding the three columns the constructor adds.
        /// </summary>
        public DateTime? PageStartDate
        {
            get
            {
                for (int i = 0; i < 3; i++)
                {
                    AppointmentDateGroupVM column = dates[i];
                    if (column.Dates.Count > 0) return column.Dates[0].Date;
                }
                return null;
            }
        }
        /// <summary>
        /// Scans right to left and returns the last date in the last non-empty column. This relies
        /// on each column listing its days in ascending order, which both loaders keep.
        /// </summary>
        public DateTime? PageEndDate
        {
            get
            {
                for (int i = 2; i >= 0; i--)
                {
                    AppointmentDateGroupVM column = dates[i];
                    if (column.Dates.Count > 0) return column.Dates.Last().Date;
                }
                return null;
            }
        }

        public bool LoadingData { get; set; }

        /// <summary>
        /// The three columns, left to right; the constructor also puts them into dates, where the
        /// loaders reach them by index 0, 1 and 2.
        /// </summary>
        private AppointmentDateGroupVM firstColumn;
        private AppointmentDateGroupVM secondColumn;
        private AppointmentDateGroupVM thirdColumn;
        /// <summary>
        /// One column of the schedule, holding one or two days. Loads clear and refill the same
        /// Dates collection, so the setter's notification only fires if a new collection is
        /// assigned.
        /// </summary>
        public class AppointmentDateGroupVM : INotifyPropertyChanged
        {
            private ObservableCollection<AppointmentDateVM> dates;

            public ObservableCollection<AppointmentDateVM> Dates
            {
                get
                {
                    return dates;
                }
                set
                {
                    dates = value;
                    OnPropertyChanged(nameof(Dates));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// One day's tile: its date, the appointments on it, two relative labels and the header
        /// brush.
        /// </summary>
        public class AppointmentDateVM : INotifyPropertyChanged
        {
            private DateTime date;

            public object DefaultHeadBackground { get; set; }
            /// <summary>
            /// Orange marks today's header; any other date uses DefaultHeadBackground, which the
            /// loader sets to the AccentBaseColorBrush resource. The result is worked out on each
            /// read from the current date.
            /// </summary>
            public object HeadBackground
            {
                get
                {
                    if (date.Date == DateTime.Today) return Brushes.Orange;
                    return DefaultHeadBackground;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string LabelA
            {
                get
                {
                    return GetLabelA(Date);
                }
            }

            public string LabelB
            {
                get
                {
                    return GetLabelB(Date);
                }
            }

            public DateTime Date
            {
                get
                {
                    return date;
                }
                // LabelA and LabelB are computed from Date on each read, so the setter raises
                // their change too, which lets bound labels refresh.
                set
                {
                    date = value;
                    OnPropertyChanged(nameof(Date));
                    OnPropertyChanged(nameof(LabelA));
                    OnPropertyChanged(nameof(LabelB));
                }
            }

            private ObservableCollection<AppointmentResume> appointments;

            public ObservableCollection<AppointmentResume> Appointments
            {
                get
                {
                    return appointments;
                }
                set
                {
                    appointments = value;
                    OnPropertyChanged(nameof(Appointments));
                }
            }

            private int DaysInYear(int year)
            {
                return 365 + (DateTime.IsLeapYear(year) ? 1 : 0);
            }

            /// <summary>
            /// Builds a relative label from the whole-day difference to today: Today, Tomorrow,
            /// Yesterday, then "in N" or "N ... ago" up to three days away, with "day" passed
            /// through Pluralize for the count. Beyond three days it gives only the weekday name; a
            /// date five days ahead yields its DayOfWeek, such as "Saturday".
            /// </summary>
            public string GetLabelA(DateTime date)
            {
                TimeSpan diff = date.Date.Subtract(DateTime.Today);
                // Both sides are midnight values, so TotalDays is a whole number and the cast
                // drops nothing.
                int difference = (int)diff.TotalDays;
                if (difference == 0)
                {
                    return "Today";
                }
                else if (difference == 1)
                {
                    return "Tomorrow";
                }
                else if (difference == -1)
                {
                    return "Yesterday";
                }
                else if (Math.Abs(difference) <= 3)
                {
                    if (difference > 0)
                    {
                        return $"in {difference} {"day".Pluralize(difference)}";
                    }
                    else
                    {
                        return $"{Math.Abs(difference)} {"day".Pluralize(difference)} ago";
                    }
                }
                else
                {
                    return $"{date.DayOfWeek.ToString()}";
                }
            }

            /// <summary>
            /// Builds the parenthesised second label. From 30 days away it counts months as whole
            /// 30-day blocks; from 4 to 29 days it counts days; within three days it names the
            /// weekday, with "last" in front for past dates.
            /// </summary>
            public string GetLabelB(DateTime date)
            {
                TimeSpan diff = date.Date.Subtract(DateTime.Today);
                int difference = (int)diff.TotalDays;

                // Integer division truncates toward zero: +45 days gives 1, -45 gives -1 and -75
                // gives -2.
                int monthDifference = (difference / 30);

                if (Math.Abs(difference) > 29)
                {
                    if (difference > 0)
                    {
                        return $"(in {monthDifference} {"month".Pluralize(monthDifference)})";
                    }
                    else
                    {
                        // -1 covers past dates 30 to 59 days back, shown as "(last month)"; -75
                        // days gives -2 and goes to the branch below with 2 as the count.
                        if (monthDifference == -1)
                        {
                            return $"(last month)";
                        }
                        else
                        {
                            return $"({Math.Abs(monthDifference)} {"month".Pluralize(monthDifference)} ago)";
                        }
                    }
                }
                else
                {
                    // Between 4 and 29 days away this gives the day count that LabelA replaces
                    // with the weekday name, and within three days it gives the weekday that
                    // LabelA replaces with a relative count.
                    if (Math.Abs(difference) > 3)
                    {
                        if (difference > 0)
                        {
                            return $"(in {difference} {"day".Pluralize(difference)})";
                        }
                        else
                        {
                            return $"({Math.Abs(difference)} {"day".Pluralize(difference)} ago)";
                        }
                    }
                    else
                    {
                        if (difference < 0)
                        {
                            return $"(last {date.DayOfWeek.ToString()})";
                        }
                        else
                        {
                            return $"({date.DayOfWeek.ToString()})";
                        }
                    }
                }
            }

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Bound to MainItemsControl; holds the three column groups in display order.
        /// </summary>
        private ObservableCollection<AppointmentDateGroupVM> dates;

        /// <summary>
        /// InitializeComponent runs first so MainItemsControl exists before its ItemsSource is set.
        /// The background is built here and rebuilt whenever the application reports a Market
        /// change.
        /// </summary>
        public AppointmentsControl()
        {
            InitializeComponent();
            firstColumn = new AppointmentDateGroupVM
            {
                Dates = new ObservableCollection<AppointmentDateVM>()
            };

            secondColumn = new AppointmentDateGroupVM
            {
                Dates = new ObservableCollection<AppointmentDateVM>()
            };

            thirdColumn = new AppointmentDateGroupVM
            {
                Dates = new ObservableCollection<AppointmentDateVM>()
            };

            dates = new ObservableCollection<AppointmentDateGroupVM>();

            Loaded += AppointmentsControl_Loaded;

            dates.Add(firstColumn);
            dates.Add(secondColumn);
            dates.Add(thirdColumn);
            MainItemsControl.ItemsSource = dates;
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        /// <summary>
        /// Only a Market change matters here; it rebuilds the background for the new market.
        /// </summary>
        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Sets the control's background to a VisualBrush over a clipped grid holding the market's
        /// image at half opacity. The -10 margin lets the image reach 10 units past each grid edge,
        /// which ClipToBounds crops, and UniformToFill scales the result to cover the control. The
        /// work goes through CheckAndInvoke, the same UI-thread helper the loaders use.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                VisualBrush brush = new VisualBrush
                {
                    Stretch = System.Windows.Media.Stretch.UniformToFill
                };
                Grid grid = new Grid
                {
                    ClipToBounds = true
                };
                Image img = new Image
                {
                    Margin = new System.Windows.Thickness(-10),
                    Opacity = 0.5
                };
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);
                brush.Visual = grid;
                Background = brush;
            });
        }

        /// <summary>
        /// Walks date forward a day at a time until it reaches a day with appointments, returns
        /// that day's list and leaves date on that day for the caller. If date passes the latest
        /// key first it returns null; an empty dictionary returns null with date untouched. Keys
        /// are midnight dates, so date must be one too. With keys Mon and Thu, a start of Tue
        /// returns Thu's list with date set to Thu; a start of Fri returns null and leaves date at
        /// Fri.
        /// </summary>
        private List<AppointmentResume> GetDay_Forward(ref DateTime date, Dictionary<DateTime, List<AppointmentResume>> dates)
        {
            if (dates.Count > 0)
            {
                DateTime end = dates.Keys.Max();
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (dates.ContainsKey(date))
                    {
                        return dates[date];
                    }
                    else
                    {
                        if (date > end) break;
                        else
                        {
                            date = date.AddDays(1);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Mirror of GetDay_Forward: steps date back to the nearest earlier day with appointments
        /// and leaves date on it, or returns null once date drops below the earliest key.
        /// </summary>
        private List<AppointmentResume> GetDay_Backward(ref DateTime date, Dictionary<DateTime, List<AppointmentResume>> dates)
        {
            if (dates.Count > 0)
            {
                DateTime start = dates.Keys.Min();
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (dates.ContainsKey(date))
                    {
                        return dates[date];
                    }
                    else
                    {
                        if (date < start) break;
                        else
                        {
                            date = date.AddDays(-1);
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Runs on a worker thread and blocks on the API request, six days forward from day or six
        /// back when goBackward. It groups the results by calendar date and fills the columns
        /// forward from column 0 or backward from column 2. load is the number GetAppointmentsBg
        /// took from loadCount. A faulted request throws out of Wait and ends the method before
        /// dataLoaded is set.
        /// </summary>
        private void GetAppointments(DateTime day, bool goBackward, int load)
        {
            AmAppointmentsApi api = ApplicationController.Instance.GetApi<AmAppointmentsApi>();
            int days = goBackward ? -6 : 6;
            var task = api.GetAppointmentsForNDays(day, days);
            task.Wait();
            // A newer page load has started since; its result fills the columns, and each write below
            // checks again on the UI thread, where the paging buttons start a load.
            if (load != loadCount) return;
            Dictionary<DateTime, List<AppointmentResume>> dates = new Dictionary<DateTime, List<AppointmentResume>>();
            bool found = false;
            // A day with at most 15 appointments counts as small and may share its column with the
            // adjacent day; a busier day takes a column alone.
            int smallTileLimit = 15;

            // A failed response is treated like an empty one: nothing is grouped, found stays
            // false and the message below appears.
            if (task.Result.Ok)
            {
                foreach (AppointmentResume appointment in task.Result.Data)
                {
                    DateTime date = appointment.DateTime.Date;
                    if (!dates.ContainsKey(date))
                    {
                        dates.Add(date, new List<AppointmentResume>());
                    }
                    dates[date].Add(appointment);
                    found = true;
                }
            }

            // With nothing found, the loops below place nothing, so the columns stay as
            // GetAppointmentsBg cleared them.
            if (!found)
            {
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    if (load != loadCount) return;
                    MetroWindow window = TreeHelper.TryFindParent<MetroWindow>(this);
                    if (window != null)
                    {
                        window.ShowMessageAsync("No appointments", "No appointments were found");
                    }
                });
            }

            // The lambdas below capture day, dayAppointments and columnIndex as variables, not
            // copies, so each one reads their values at the time it runs.
            List<AppointmentResume> dayAppointments = null;

            // Going backward fills from the rightmost column leftward, so the latest days stay on
            // the right and each column still reads earliest to latest.
            int columnIndex = goBackward ? 2 : 0;
            if (goBackward)
            {
                while (columnIndex >= 0)
                {
                    dayAppointments = GetDay_Backward(ref day, dates);
                    if (dayAppointments != null)
                    {
                        ApplicationController.Instance.CheckAndInvoke(() =>
                        {
                            if (load != loadCount) return;
                            this.dates[columnIndex].Dates.Clear();
                        });
                        // The found day is small, so look one day further back: nextDay keeps the
                        // found day while day moves to the earlier candidate.
                        if (dayAppointments.Count <= smallTileLimit)
                        {
                            DateTime nextDay = day;
                            day = day.AddDays(-1);
                            List<AppointmentResume> earlierDayAppointments = GetDay_Backward(ref day, dates);
                            // A busy earlier day can't share, so the found day stands alone. The
                            // busy day goes one column to the left, or is left off the page when
                            // this is already column 0.
                            if (earlierDayAppointments != null && earlierDayAppointments.Count > smallTileLimit)
                            {
                                ApplicationController.Instance.CheckAndInvoke(() =>
                                {
                                    if (load != loadCount) return;
                                    this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = nextDay, Appointments = new ObservableCollection<AppointmentResume>(dayAppointments), DefaultHeadBackground = FindResource("AccentBaseColorBrush") });
                                    if (columnIndex >= 1)
                                    {
                                        // The lambda changes the same columnIndex variable that the loop
                                        // uses. A busy earlier day therefore takes the next column
                                        // to the left, and the loop's own decrement then skips
                                        // past it.
                                        columnIndex--;
                                        this.dates[columnIndex].Dates.Clear();
                                        this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = day, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(earlierDayAppointments) });
                                    }
                                });
                            }
                            else
                            {
                                ApplicationController.Instance.CheckAndInvoke(() =>
                                {
                                    if (load != loadCount) return;
                                    // When no earlier day exists the found day stands alone;
                                    // otherwise the earlier day goes first, so the column lists
                                    // its days in date order.
                                    if (earlierDayAppointments != null)
                                    {
                                        this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = day, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(earlierDayAppointments) });
                                    }

                                    this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = nextDay, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(dayAppointments) });
                                });
                            }
                        }
                        else
                        {
                            // A busy found day fills the column by itself.
                            ApplicationController.Instance.CheckAndInvoke(() =>
                            {
                                if (load != loadCount) return;
                                this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = day, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(dayAppointments) });
                            });
                        }
                    }
                    // day sits on the earliest day used so far, so this starts the next column's
                    // search before it.
                    day = day.AddDays(-1);
                    columnIndex--;
                }
            }
            else
            {
                // Example: starting Mon with Mon 10, Tue 20, Thu 5 and Fri 5 appointments. Mon
                // goes to column 0; Tue is busy, so it opens column 1 alone; the search then
                // reaches Thu for column 2, and since Thu is small, Fri joins it.
                while (columnIndex < 3)
                {
                    dayAppointments = GetDay_Forward(ref day, dates);
                    if (dayAppointments != null)
                    {
                        ApplicationController.Instance.CheckAndInvoke(() =>
                        {
                            if (load != loadCount) return;
                            this.dates[columnIndex].Dates.Clear();
                            this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = day, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(dayAppointments) });

                        });


                        // Small day: try to pair it with the next day that has appointments,
                        // searching from the day after.
                        if (dayAppointments.Count <= smallTileLimit)
                        {
                            day = day.AddDays(1);
                            dayAppointments = GetDay_Forward(ref day, dates);
                            if (dayAppointments != null)
                            {
                                ApplicationController.Instance.CheckAndInvoke(() =>
                                {
                                    if (load != loadCount) return;
                                    // A busy next day moves to the next column instead of sharing,
                                    // and past column 2 it is left off this page. The increment
                                    // changes the loop's own columnIndex as well.
                                    if (dayAppointments.Count > smallTileLimit)
                                    {
                                        columnIndex++;
                                        if (columnIndex < 3)
                                        {
                                            this.dates[columnIndex].Dates.Clear();
                                        }
                                    }

                                    if (columnIndex < 3)
                                    {
                                        this.dates[columnIndex].Dates.Add(new AppointmentDateVM { Date = day, DefaultHeadBackground = FindResource("AccentBaseColorBrush"), Appointments = new ObservableCollection<AppointmentResume>(dayAppointments) });
                                    }
                                });

                            }
                        }
                    }
                    // day sits on the last day placed, so this moves the next search past it.
                    day = day.AddDays(1);
                    columnIndex++;
                }
            }
            // Reached only by a load that passed the stale check; Loaded reads it to avoid
            // reloading.
            dataLoaded = true;
        }

        bool dataLoaded = false;

        /// <summary>
        /// Incremented by each GetAppointmentsBg call; a load whose captured number no longer
        /// matches has been superseded.
        /// </summary>
        private int loadCount;

        /// <summary>
        /// Loaded can fire each time the control re-enters the visual tree. The first visible load
        /// starts from today, and later events are skipped once dataLoaded is set.
        /// </summary>
        private async void AppointmentsControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!dataLoaded && IsVisible)
            {
                GetAppointmentsBg(DateTime.Today, false);
            }
        }

        /// <summary>
        /// Clears the columns and shows the progress ring, then loads on a worker thread. The
        /// finally block hides the ring even if the load throws, unless a newer load has started.
        /// </summary>
        private void GetAppointmentsBg(DateTime date, bool goBackward = false)
        {
            // Taking the number before the worker starts lets GetAppointments and the finally
            // block tell whether a newer load has begun.
            var load = ++loadCount;
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                dates[0].Dates.Clear();
                dates[1].Dates.Clear();
                dates[2].Dates.Clear();
            });


            // Set directly rather than through CheckAndInvoke, so this method is expected to run
            // on the UI thread, as the Loaded and click handlers do.
            ControlProgressRing.IsActive = true;
            Task.Run(() =>
            {
                try
                {
                    GetAppointments(date, goBackward, load);
                }
                finally
                {
                    // The finally runs whether the load completes, returns early as stale or
                    // throws. The check stops an older load that finishes late from hiding the
                    // ring of a newer one.
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        if (load == loadCount)
                            ControlProgressRing.IsActive = false;
                    });
                }
            });
        }

        /// <summary>
        /// Loads forward from the day after the last shown date, or from tomorrow when nothing is
        /// shown.
        /// </summary>
        private void NextPage()
        {
            DateTime startDate = PageEndDate ?? DateTime.Today;
            GetAppointmentsBg(startDate.AddDays(1));
        }

        /// <summary>
        /// Loads backward from the day before the first shown date, or from yesterday when the page
        /// is empty.
        /// </summary>
        private void PreviousPage()
        {
            DateTime endDate = PageStartDate ?? DateTime.Today;
            GetAppointmentsBg(endDate.AddDays(-1), true);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            PreviousPage();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        /// <summary>
        /// Searches backward from eight days before the first shown date, so a page starting on a
        /// Wednesday searches back from the Tuesday of the week before.
        /// </summary>
        private void btnPreviousWeek_Click(object sender, RoutedEventArgs e)
        {
            DateTime endDate = PageStartDate ?? DateTime.Today;
            GetAppointmentsBg(endDate.AddDays(-8), true);
        }

        /// <summary>
        /// Searches forward from eight days after the last shown date, so a page ending on a
        /// Wednesday searches from the Thursday of the following week.
        /// </summary>
        private void btnNextWeek_Click(object sender, RoutedEventArgs e)
        {
            DateTime startDate = PageEndDate ?? DateTime.Today;
            GetAppointmentsBg(startDate.AddDays(8));
        }

        /// <summary>
        /// Loads forward from today whatever page is shown.
        /// </summary>
        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            GetAppointmentsBg(DateTime.Today);
        }

        /// <summary>
        /// Double-clicking an appointment starts the patient request for its ClientId and hands the
        /// pending task, with the appointment Id, to the main window's ShowPrepareAction.
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Items whose DataContext is not an AppointmentResume are ignored.
            AppointmentResume appointment = (sender as FrameworkElement).DataContext as AppointmentResume;
            if (appointment != null)
            {
                var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                var task = api.GetPatientAsync(appointment.ClientId, false);
                if (Application.Current.MainWindow is IMainWindow controller)
                {
                    controller.ShowPrepareAction(task, appointment.Id);
                }
            }
        }

        /// <summary>
        /// Same action on a single click, except that it does nothing while the main window reports
        /// an open flyout.
        /// </summary>
        private void ListBoxItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IMainWindow mainWindowController = Application.Current.MainWindow as IMainWindow;

            if (mainWindowController != null && mainWindowController.FlyoutIsOpen())
            {
                return;
            }

            AppointmentResume appointment = (sender as FrameworkElement).DataContext as AppointmentResume;
            if (appointment != null)
            {
                var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                var task = api.GetPatientAsync(appointment.ClientId, false);

                if (mainWindowController != null)
                {
                    mainWindowController.ShowPrepareAction(task, appointment.Id);
                }
            }
        }
    }
}
