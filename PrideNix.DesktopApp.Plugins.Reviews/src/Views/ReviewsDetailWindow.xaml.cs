/*
 * Modal window that shows one review or survey, backed by the nested view model Vm, which the
 * constructor sets as DataContext. After creating the window, the caller passes the review in
 * through SetReview. The Review setter then raises change events for every derived display
 * property so the bindings refresh. The buttons close the window, open the linked client through a
 * patient lookup on the main window, or send a flag request. Escape also closes the window. The
 * flag handlers set DialogResult, which closes a window opened with ShowDialog and reports the
 * outcome to the caller.
 */
namespace PrideNix.DesktopApp.Views
{
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using System.Threading.Tasks;
    using MahApps.Metro.Controls;
    using PrideNix.DesktopApp.Core.Api;
    using PrideNix.DesktopApp.Core.Controllers;
    using PrideNix.DesktopApp.Core.Views;
    using PrideNix.DesktopApp.Plugins.Reviews.Models;
    using PrideNix.DesktopApp.Plugins.Reviews.Api;


    /// <summary>
    /// Interaction logic for ReviewsDetailWindow.xaml
    /// </summary>
    public partial class ReviewsDetailWindow : MetroWindow
    {
        /// <summary>
        /// Created once in the constructor and used as the binding source; the private setter stops
        /// callers from replacing it.
        /// </summary>
        public Vm ViewModel { get; private set; }
        private Review Review { get; set; }

        public void SetReview(Review review)
        {
            // Goes through the view model's Review setter, so bindings update without other calls.
            this.ViewModel.Review = review;
        }

        public ReviewsDetailWindow()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.ViewModel = new Vm();

            this.DataContext = this.ViewModel;

            // A Preview (tunnelling) key event reaches the window before the focused child
            // control, so Escape closes the window even while a child has focus.
            this.PreviewKeyDown += this.ReviewsDetailWindow_PreviewKeyDown;
        }

        private void ReviewsDetailWindow_PreviewKeyDown(object sender, KeyEventArgs e)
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

        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            AmProviderServicesApi amProviderServicesApi = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
            // Without a client id, no lookup is made and only a message box is shown.
            if (!string.IsNullOrEmpty(this.ViewModel.Review.PersonId))
            {
                ApiResponse<Core.Models.PatientDto> patient = await amProviderServicesApi.GetPatientAsync(this.ViewModel.Review.PersonId, false);
                // If the lookup fails or returns no data, the window stays open and the failure
                // is shown.
                if (patient.Ok && patient.Data != null)
                {
                    // The window is closed before the patient is passed to the main window.
                    this.Close();
                    IMainWindow mainWindow = Application.Current.MainWindow as IMainWindow;
                    // Task.Run wraps the response that has already been fetched in a task, which
                    // is what ShowPrepareAction takes.
                    mainWindow.ShowPrepareAction(Task.Run(() => patient));
                }
                else
                {
                    MessageBox.Show(this, patient.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("This Review doesn't yet have a client associated with it");
            }
        }

        private async void ToggleSwitch_IsCheckedChanged(object sender, EventArgs e)
        {
            // The toggle and the flag button send the same request: a flag post for the current
            // Review.Id. Nothing in the view model changes locally.
            var response = await ApplicationController.Instance
                .GetApi<ReviewsApi>().FlagReview(this.ViewModel.Review.Id);
            if (!response.Ok)
            {
                MessageBox.Show(response.Message, "Error setting value", MessageBoxButton.OK, MessageBoxImage.Error);
                // Setting DialogResult closes a window shown with ShowDialog, so after the error
                // box the window closes with false; on success it closes with true.
                this.DialogResult = false;
            } else
            {
                this.DialogResult = true;
            }
        }

        private async void btnFlag_Click(object sender, RoutedEventArgs e)
        {
            var response = await ApplicationController.Instance
                .GetApi<ReviewsApi>().FlagReview(this.ViewModel.Review.Id);
            if (!response.Ok)
            {
                MessageBox.Show(response.Message, "Error setting value", MessageBoxButton.OK, MessageBoxImage.Error);
                // As in the toggle handler, both outcomes close the dialog, with the result
                // telling the caller whether the request succeeded.
                this.DialogResult = false;
            }
            else
            {
                this.DialogResult = true;
            }
        }

#pragma warning disable CS0649 // Field is never assigned to
        /// <summary>
        /// View model for the window; every display property except WindowHeader is computed from
        /// Review.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private string _windowHeader = "Client Review Details";
            private Review _review;

            public event PropertyChangedEventHandler PropertyChanged;

            public Review Review
            {
                get { return this._review; }
                set
                {
                    this._review = value;
                    // The derived properties have no setters of their own, so each is raised by
                    // name after Review changes. A new derived property must be added to this list
                    // or its binding will not refresh.
                    this.OnPropertyChanged();
                    this.OnPropertyChanged(nameof(this.ClientButtonVisible));
                    this.OnPropertyChanged(nameof(this.QuestionsLabelVisible));
                    this.OnPropertyChanged(nameof(this.IsActionVisible));
                    this.OnPropertyChanged(nameof(this.ReviewLabelVisible));
                    this.OnPropertyChanged(nameof(this.WindowTitle));
                    this.OnPropertyChanged(nameof(this.HeaderText));
                }
            }
            public string WindowHeader
            {
                get { return this._windowHeader; }
                set
                {
                    this._windowHeader = value;
                    this.OnPropertyChanged();
                }
            }

            public string WindowTitle
            {
                // WindowTitle and HeaderText both give "Client Survey" when the review has at
                // least one question, and "Client Review" otherwise.
                get { return this.IsSurvey ? "Client Survey" : "Client Review"; }
            }

            public string HeaderText
            {
                get { return this.IsSurvey ? "Client Survey" : "Client Review"; }
            }

            public Visibility ReviewLabelVisible
            {
                // A null review, or a message that is empty or only whitespace, collapses the
                // label.
                get { return !string.IsNullOrWhiteSpace(this.Review?.Message) ? Visibility.Visible : Visibility.Collapsed; }
            }

            public bool IsSurvey
            {
                // False for a null review, a null Questions list or an empty one.
                get { return this.Review?.Questions != null && this.Review.Questions.Count > 0; }
            }

            public Visibility QuestionsLabelVisible
            {
                get
                {
                    return this.IsSurvey ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility IsActionVisible
            {
                // Collapsed when there is no review or when Changeable is false.
                get { return this.Review == null || !this.Review.Changeable ? Visibility.Collapsed : Visibility.Visible; }
            }

            public Visibility ClientButtonVisible
            {
                get
                {
                    // A PersonId that is null, empty or only whitespace collapses the client
                    // button.
                    return !string.IsNullOrWhiteSpace(this.Review?.PersonId) ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            /// <summary>
            /// When no name is passed, CallerMemberName fills in the name of the calling property.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string name = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
#pragma warning restore CS0649 // Field is never assigned to
    }
}
