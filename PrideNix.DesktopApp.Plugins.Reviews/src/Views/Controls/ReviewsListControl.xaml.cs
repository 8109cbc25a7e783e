/*
 * Shows one page of reviews from the last 100 days in a grid, with paging, reload and a detail
 * dialog. Every load goes through GetReviewsBg, which numbers the request with loadCount and runs
 * GetReviews on a pool thread; only the newest request may replace the list. The nested Vm is the
 * DataContext: it holds the page number and the review collection and raises change events for
 * values derived from them, from the current date, or from the application's Market and Labels
 * properties. The control itself rebuilds its background whenever Market changes.
 */
using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Plugins.Reviews.Api;
using PrideNix.DesktopApp.Plugins.Reviews.Models;
using PrideNix.DesktopApp.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Controls
{
    /// <summary>
    /// Interaction logic for ReviewsListControl.xaml
    /// </summary>
    public partial class ReviewsListControl : UserControl
    {
        /// <summary>
        /// Set to true at the end of GetReviews once the newest request returns, whether or not the
        /// response was Ok; LoadingData is set alongside it.
        /// </summary>
        bool _dataLoaded = false;
        public bool LoadingData { get; set; }
        bool _showingConfirmed;

        public ReviewsListControl()
        {
            InitializeComponent();
            ViewModel = new Vm();
            this.DataContext = ViewModel;

            LoadingData = false;

            _showingConfirmed = true;

            this.Loaded += ReviewsListControl_Loaded;

            // FindResource throws when the key is missing, so the accent brush resource must be
            // reachable from this control; this brush becomes HeadBackground's value on every day
            // except today.
            ViewModel.DefaultHeadBackground = this.FindResource("AccentBaseColorBrush");

            // Sets the initial background for the current market;
            // Instance_ApplicationPropertyChanged rebuilds it whenever Market changes.
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;

            // Lets the view model ask for a reload through the same numbered path that the buttons
            // use.
            ViewModel.FetchNext += ViewModel_FetchNext;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if(propertyname=="Market")
            {     
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Builds the brush from the market's image. The image is half transparent, and its margin
        /// of -10 pushes it 10 units past every edge of the clipping grid, so only its inner part
        /// shows. UniformToFill scales the grid to cover the whole control, cropping whatever
        /// overflows. Null defaults are passed to BuildImagePath unchanged.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                var visualBrush = new VisualBrush() { Stretch = Stretch.UniformToFill };
                var grid = new Grid() { ClipToBounds = true };

                var background = new Image()
                {
                    Margin = new Thickness(-10),
                    Opacity = 0.5,
                };

                background.Source = new BitmapImage(new Uri(Core.Local.Images.BuildImagePath(image, market)));
                grid.Children.Add(background);

                visualBrush.Visual = grid;
                this.Background = visualBrush;
            });
        }

        public Vm ViewModel { get; set; }



        private void ViewModel_FetchNext(object sender, EventArgs e)
        {
            GetReviewsBg();
        }



        private void ReviewsListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control enters the visual tree, so a fetch starts on
            // every such load, but only while the control is visible.
            if (this.IsVisible)
            {
                GetReviewsBg();
            }
        }

        /// <summary>
        /// Number of the latest request; each request compares its own number with this one to
        /// learn whether it is still the newest. For example, clicking Next twice quickly starts
        /// loads 1 and 2. If load 1 ends late, it neither replaces the list nor hides the spinner
        /// that load 2 still needs.
        /// </summary>
        private int loadCount;

        /// <summary>
        /// Starts the spinner on the UI thread, then fetches on a pool thread. An exception is shown
        /// in a message box. The finally block stops the spinner and shows the grid, even when the
        /// request fails or throws, unless a newer load has started.
        /// </summary>
        private void GetReviewsBg()
        {
            ControlProgressRing.IsActive = true;
            var load = ++loadCount;

            // Task.Run moves the request off the calling thread. The task is not awaited, so this
            // method returns at once, and errors surface only through the catch below.
            Task.Run(async () =>
            {
                try
                {
                    await GetReviews(load);
                }
                catch (Exception ex)
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() => MessageBox.Show(ex.Message, "Error loading reviews", MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    ApplicationController.Instance.CheckAndInvokeAsync(() =>
                    {
                        // loadCount is read when this delegate runs, not when the request
                        // finished, so a load started in between still wins.
                        if (load != loadCount) return;
                        ControlProgressRing.IsActive = false;
                        ReviewsGrid.Visibility = Visibility.Visible;
                    });
                }
            });
        }

        private async Task GetReviews(int load)
        {
            // The list is emptied up front only if one already exists. A failed first load
            // therefore leaves Reviews null, while a failed later load leaves an empty collection;
            // either way ReviewsListVisible turns Collapsed.
            if(ViewModel.Reviews!=null)
            {
                ViewModel.Reviews = new ObservableCollection<Review>();
            }

 
            // Requests the current page for the window from 100 days before today up to tomorrow.
            // For example, if today is the 10th, the window is 100 days before the 10th up to the
            // 11th.
            var response = await ApplicationController.Instance.GetApi<ReviewsApi>().GetReviews(ViewModel.PageNumber, DateTime.Today.AddDays(-100), DateTime.Today.AddDays(1));
            // A newer load has started since; its page is the one shown.
            if (load != loadCount) return;

            // Any Ok response replaces the list, even an empty page, which then collapses the list
            // through ReviewsListVisible.
            if (response.Ok)
            {              
                ViewModel.Reviews = new ObservableCollection<Review>(response.Data);
            }
            LoadingData = true;
            _dataLoaded = true;
        }

        

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Paging back stops at page 1; the PageNumber setter also ignores values below 1.
            if (ViewModel.PageNumber > 1)
            {
                ViewModel.PageNumber -= 1;
                GetReviewsBg();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is checked here; a page past the last one is requested like any other
            // and shows whatever the API returns.
            ViewModel.PageNumber += 1;
            GetReviewsBg();
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            GetReviewsBg();
        }

        private void ConfirmedToggleSwitch_OnIsCheckedChanged(object sender, EventArgs e)
        {
        }

        private async void btnConfirm_Click(object sender, EventArgs e)
        {
            var review = ((FrameworkElement)sender).DataContext;
            var applicationController = ApplicationController.Instance;
            var reviewsApi = applicationController.GetApi<ReviewsApi>();
            var machineName = applicationController.MachineName;
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Reuses the row handler, which reads only the sender's DataContext, so the null event
            // arguments are never touched.
            DataGridRow_MouseUp(sender, null);
        }

        private void DataGridRow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Anything whose DataContext is not a Review is ignored; a sender that is not a
            // FrameworkElement would throw here instead.
            var review = (sender as FrameworkElement).DataContext as Review;

            if (review != null)
            {
                var reviewDetailWindow = new ReviewsDetailWindow();
                reviewDetailWindow.SetReview(review);
                reviewDetailWindow.Owner = ApplicationController.Instance.MainWindow as Window;

                reviewDetailWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // ShowDialog blocks until the window closes. The list reloads only when the dialog
                // result is true, and a null result counts as false.
                if (reviewDetailWindow.ShowDialog().GetValueOrDefault())
                {
                    GetReviewsBg();
                }
            }
        }

        private void ReviewsGrid_Error(object sender, ValidationErrorEventArgs e)
        {
            // Binding validation errors are only written to the console; nothing is shown to the
            // user.
            Console.Write(e.ToString());
        }

        /// <summary>
        /// Most properties here are computed on each get, so the setters and the
        /// application-property handler must raise the names of every derived property by hand.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts at today, so HeadBackground is orange and LabelA reads Today until
            /// CurrentDateTime is set.
            /// </summary>
            private DateTime _currentDateTime = DateTime.Today;
            private int _pageNumber = 1;
            private ObservableCollection<Review> _reviews;

            public Vm()
            {
                ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
            }

          

            public object DefaultHeadBackground { get; set; }

            public object HeadBackground
            {
                get
                {
                    // Compares dates only, so any time on today's date counts.
                    if (_currentDateTime.Date == DateTime.Today)
                        return Brushes.Orange;
                    else
                        return DefaultHeadBackground;
                }
            }

            public DateTime CurrentDateTime
            {
                get { return _currentDateTime; }
                set
                {
                    _currentDateTime = value;
                    OnPropertyChanged("CurrentDateTime");
                    // The labels and HeadBackground are computed from CurrentDateTime, so they are
                    // raised together with it.
                    OnPropertyChanged("LabelA");
                    OnPropertyChanged("LabelB");
                    OnPropertyChanged("HeadBackground");
                }
            }

            public Visibility IsPatientVisible
            {
                get
                {
                    // IsPatientVisible and IsAppointmentVisible are shown only for the "VET"
                    // market; AreActionsVisible is the opposite.
                    if (ApplicationController.Instance.Market == "VET")
                        return Visibility.Visible;

                    return Visibility.Collapsed;
                }
            }

            public string ClientLabel
            {
                get
                {
                    var labels = ApplicationController.Instance.Labels;

                    // Falls back to Client when the application's labels have no patient entry;
                    // otherwise the stored value must be a string, or the cast throws.
                    if (!labels.ContainsKey("patient"))
                        return "Client";

                    return (string)labels["patient"];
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


            public Visibility IsAppointmentVisible
            {
                get
                {
                    if (ApplicationController.Instance.Market == "VET")
                        return Visibility.Visible;

                    return Visibility.Collapsed;
                }
            }

            public string LabelA
            {
                get
                {
                    return GetLabelA(CurrentDateTime);
                }
            }

            public string LabelB
            {
                get
                {
                    return GetLabelB(CurrentDateTime);
                }
            }

            public ObservableCollection<Review> Reviews
            {
                get { return _reviews; }
                set
                {
                    _reviews = value;
                    OnPropertyChanged("Reviews");
                    OnPropertyChanged("ReviewsListVisible");
                }
            }


            /// <summary>
            /// Depends on Reviews, so the Reviews setter raises its change too.
            /// </summary>
            public Visibility ReviewsListVisible
            {
                get
                {
                    if (_reviews != null && _reviews.Count > 0)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Raised by OnFetchNext; the control answers by starting a numbered load through
            /// GetReviewsBg.
            /// </summary>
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

            /// <summary>
            /// Counts whole days from today to the date, both taken at midnight, and names the day:
            /// Today, Tomorrow, Yesterday, the weekday name beyond three days either way, and
            /// otherwise a count. For example, a date two days ahead gives "in 2 " followed by the
            /// Pluralize result for day, and a date 10 days back gives its weekday name.
            /// </summary>
            public string GetLabelA(DateTime date)
            {
                var dateSpan = date.Date.Subtract(DateTime.Today);
                int days = (int)dateSpan.TotalDays;
                string label = "";
                switch (days)
                {
                    case 0:
                        label = "Today";
                        break;

                    case 1:
                        label = "Tomorrow";
                        break;

                    case -1:
                        label = "Yesterday";
                        break;

                    default:

                        if (Math.Abs(days) > 3)
                        {
                            label = date.DayOfWeek.ToString();
                        }
                        else if (days > 0)
                        {
                            label = $"in {days} {"day".Pluralize(days)}";
                        }
                        else
                        {
                            label = $"{Math.Abs(days)} {"day".Pluralize(days)} ago";
                        }
                        break;
                }
                return label;
            }

            /// <summary>
            /// Gives a bracketed, longer-range hint that complements GetLabelA. Months are days
            /// divided by 30 with integer division, which truncates toward zero. So 45 days ahead
            /// gives months 1, 45 days back gives -1 and "(last month)", and 65 days back gives -2,
            /// shown through Math.Abs as 2. From 4 to 29 days away the count is in days. Within 3
            /// days the label shows the weekday, prefixed by last for past dates.
            /// </summary>
            public string GetLabelB(DateTime date)
            {
                var dateSpan = date.Date.Subtract(DateTime.Today);
                int days = (int)dateSpan.TotalDays;
                int months = days / 30;
                string label = "";

                // Beyond 29 days in either direction the label is given in months. Past months are
                // negative, so one month back reads "(last month)".
                if (Math.Abs(days) > 29)
                {
                    if (days > 0)
                    {
                        label = $"(in {months} { "month".Pluralize(months)})";
                    }
                    else
                    {
                        if (months == -1)
                        {
                            label = "(last month)";
                        }
                        else
                        {
                            label = $"({Math.Abs(months)} { "month".Pluralize(months) } ago)";
                        }
                    }
                }
                else if (Math.Abs(days) > 3)
                {
                    if (days > 0)
                    {
                        label = $"(in {days} { "day".Pluralize(days)})";
                    }
                    else
                    {
                        label = $"({Math.Abs(days)} { "day".Pluralize(days) } ago)";
                    }
                }
                else
                {
                    label = days < 0 ? $"(last {date.DayOfWeek.ToString()})" : $"({date.DayOfWeek.ToString()})";
                }
                return label;
            }

            public string Title
            {
                get
                {
                    return "Client Reviews";
                }
            }

            public int PageNumber
            {

                get
                {
                    return _pageNumber;
                }
                set
                {
                    // Values below 1 are dropped silently with no change event, so the page number
                    // never falls under 1.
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
                get
                {
                    return _pageNumber > 1;
                }
            }

            /// <summary>
            /// Re-raises only the properties computed from the changed application property. Labels
            /// affects ClientLabel, and Market affects the three visibility properties; other names
            /// are ignored.
            /// </summary>
            private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
            {
                if(propertyname == "Labels")
                {
                    OnPropertyChanged("ClientLabel");
                }
                else if(propertyname == "Market")
                {
                    OnPropertyChanged("IsPatientVisible");
                    OnPropertyChanged("AreActionsVisible");
                    OnPropertyChanged("IsAppointmentVisible");
                }
            }
        }

        /// <summary>
        /// Signature used by FetchNext; it has the same shape as the standard EventHandler.
        /// </summary>
        public delegate void FetchNextEventHandler(object sender, EventArgs e);
    }
}
