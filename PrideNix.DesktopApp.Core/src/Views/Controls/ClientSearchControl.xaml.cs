/*
 * Runs the client search tab. Typing fetches name suggestions into a pop-up list, and pressing
 * Return or picking a suggestion runs a patient search. Clicking a found patient hands a pending
 * patient lookup to the main window's ShowPrepareAction. The nested Vm is the DataContext and
 * holds the suggestion list and a Results collection that PerformSearch fills with one
 * SearchResult. loadCount tags each search so an older, slower response is dropped, and
 * loadingAutoComplete lets only one suggestion request run at a time. The background image is
 * rebuilt whenever the application's Market property changes.
 */
using PrideNix.DesktopApp.Core;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for ClientSearchControl.xaml
    /// </summary>

    [ApplicationView(UILocation = "MainTabControl")]
    public partial class ClientSearchControl : UserControl, ITabView, INotifyPropertyChanged
    {
        /// <summary>
        /// True while a suggestion request is in flight. Keystrokes during that time start no other
        /// request and are not queued.
        /// </summary>
        private bool loadingAutoComplete = false;

        /// <summary>
        /// Incremented by each PerformSearch; a search whose captured number no longer matches has
        /// been overtaken by a newer one.
        /// </summary>
        private int loadCount;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public PackIconMaterialKind Icon
        {
            get { return PackIconMaterialKind.AccountSearch; }
        }

        public string ViewId
        {
            get { return "ClientSearch"; }
        }

        public string TabToolTip
        {
            get { return "Clients"; }
        }

        public int PreferedPosition { get { return 2; } }

        public class Vm : INotifyPropertyChanged
        {
            private ObservableCollection<string> autoCompleteItems;
            private ObservableCollection<SearchResult> results;

            public event PropertyChangedEventHandler PropertyChanged;

            public Vm()
            {
                this.results = new ObservableCollection<SearchResult>();
            }

            /// <summary>
            /// Null until the first suggestion load or text clear assigns a collection. Each update
            /// replaces the whole collection, so this setter's notification is what refreshes the
            /// list.
            /// </summary>
            public ObservableCollection<string> AutoCompleteItems
            {
                get { return this.autoCompleteItems; }
                set { this.autoCompleteItems = value; this.OnPropertyChanged("AutoCompleteItems"); }
            }

            /// <summary>
            /// Starts as the empty collection made in the constructor; PerformSearch clears it and
            /// adds a single SearchResult.
            /// </summary>
            public ObservableCollection<SearchResult> Results
            {
                get { return this.results; }
                set { this.results = value; this.OnPropertyChanged("Results"); }
            }

            protected void OnPropertyChanged(string name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public Vm ViewModel { get; set; }

        public ClientSearchControl()
        {
            InitializeComponent();
            this.ViewModel = new Vm();
            this.DataContext = this.ViewModel;
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                var brush = new VisualBrush();
                brush.Stretch = Stretch.UniformToFill;
                var grid = new Grid() { ClipToBounds = true, };
                var img = new Image();
                img.Margin = new Thickness(-10);
                img.Opacity = 0.5d;
                img.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));
                grid.Children.Add(img);

                brush.Visual = grid;
                this.Background = brush;
            });
        }

        /// <summary>
        /// Every key release except Return asks for suggestions, including arrows and modifiers,
        /// and the returned task is not awaited.
        /// </summary>
        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) { this.LoadAutoComplete(this.txtSearch.Text); }
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Return is handled on key down and skipped on key up, so pressing Return never also
            // fetches suggestions.
            if (e.Key == Key.Return)
            {
                var searchStr = this.txtSearch.Text;
                // Needs at least three characters that are not all whitespace: "ab" is ignored
                // while "abc" searches. The progress ring shown here is hidden again by
                // PerformSearch's finally block.
                if (!string.IsNullOrWhiteSpace(searchStr) && searchStr.Length >= 3)
                {
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        this.AutoCompleteBox.Visibility = Visibility.Hidden;
                        this.ControlProgressRing.Visibility = Visibility.Visible;
                    });
                    // Not awaited, so this handler returns at the search's first await and the
                    // rest of the search continues later.
                    this.PerformSearch(searchStr);
                }
            }
        }

        private async Task PerformSearch(string searchStr)
        {
            // Example: searches A and B capture 1 and 2. When A's response arrives, loadCount is
            // 2, so A returns without touching Results or the ring.
            var load = ++loadCount;
            try
            {
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    // Old results disappear as soon as a new search starts, before its response
                    // arrives.
                    if (this.ViewModel.Results != null) { this.ViewModel.Results.Clear(); }
                });
                var response = await ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientsAsync(searchStr);
                // A newer search has started since; its results are shown.
                if (load != loadCount) return;
                var patients = response.Data;
                if (patients != null && patients.Count > 0)
                {
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        // Results is left holding exactly one SearchResult, which pairs the
                        // patients with the text that found them.
                        this.ViewModel.Results.Clear();
                        this.ViewModel.Results.Add(new SearchResult() { Patients = patients, SearchString = searchStr });
                    });
                }
                else
                {
                    // If TryFindParent finds no MetroWindow, a search with no patients ends
                    // without any message.
                    var window = TreeHelper.TryFindParent<MetroWindow>(this);
                    if (window != null)
                    {
                        await window.ShowMessageAsync("No Results", $"No patients/clients were found searching by \"{searchStr}\"");
                    }
                }
            }
            finally
            {
                // Runs on success, on failure and on the early return. The check keeps a
                // superseded search from hiding the ring that a newer search is still using.
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    if (load == loadCount)
                        this.ControlProgressRing.Visibility = Visibility.Hidden;
                });
            }
        }

        private async Task LoadAutoComplete(string text)
        {
            // Blank text hides the list without making a request, and the current items are kept.
            if (string.IsNullOrWhiteSpace(text))
            {
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    this.AutoCompleteBox.Visibility = Visibility.Hidden;
                });
                return;
            }
            if (!loadingAutoComplete)
            {
                // Set before the await, so a keystroke arriving meanwhile sees true and returns at
                // once.
                loadingAutoComplete = true;
                try
                {
                    // The suggestions match the text at the start of this request; text typed
                    // meanwhile only gets suggestions on the next key release after this one
                    // completes.
                    var response = await ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientNamesAsync(text);
                    var names = response.Data;
                    if (names != null && names.Count > 0)
                    {
                        ApplicationController.Instance.CheckAndInvoke(() =>
                        {
                            this.AutoCompleteBox.Visibility = Visibility.Visible;
                            this.ViewModel.AutoCompleteItems = names;
                        });
                    }
                    else
                    {
                        ApplicationController.Instance.CheckAndInvoke(() =>
                        {
                            this.AutoCompleteBox.Visibility = Visibility.Hidden;
                            this.ViewModel.AutoCompleteItems = new ObservableCollection<string>();
                        });
                    }
                }
                finally
                {
                    // Reset in finally so a failed request does not block every later suggestion
                    // load.
                    loadingAutoComplete = false;
                }
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Each result item's DataContext is a PatientDto. The lookup task is handed over
            // unawaited, so the main window receives it while the request is still running.
            var patient = (sender as FrameworkElement).DataContext as PatientDto;
            if (patient != null)
            {
                var window = Application.Current.MainWindow as IMainWindow;
                if (window != null)
                {
                    var dataTask = ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(patient.Id);
                    window.ShowPrepareAction(dataTask);
                }
            }
        }

        private void ListBoxItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Console.Write("MouseUP");
            var window = Application.Current.MainWindow as IMainWindow;
            // While the flyout is open a click on a result is ignored; otherwise this does the
            // same as the double-click handler.
            if (window != null && window.FlyoutIsOpen()) { return; }
            var patient = (sender as FrameworkElement).DataContext as PatientDto;
            if (patient != null && window != null)
            {
                var dataTask = ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(patient.Id);
                window.ShowPrepareAction(dataTask);
            }
        }

        private void AutoCompleteListBoxItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var window = Application.Current.MainWindow as IMainWindow;
            if (window != null && window.FlyoutIsOpen()) { return; }
            // The chosen suggestion becomes the search text. Unlike the Return path, this path has
            // no three-character check and does not make the progress ring visible.
            var text = (sender as FrameworkElement).DataContext as string;
            this.txtSearch.Text = text;
            this.PerformSearch(this.txtSearch.Text);
            this.AutoCompleteBox.Visibility = Visibility.Hidden;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Handles the box being cleared by any means: the list is hidden and replaced by an
            // empty collection.
            if (string.IsNullOrEmpty(this.txtSearch.Text))
            {
                ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    this.AutoCompleteBox.Visibility = Visibility.Hidden;
                    this.ViewModel.AutoCompleteItems = new ObservableCollection<string>();
                });
            }
        }

        public class SearchResult : INotifyPropertyChanged
        {
            private ObservableCollection<PatientDto> patients;
            private string searchString;

            public event PropertyChangedEventHandler PropertyChanged;

            public string SearchString
            {
                get { return this.searchString; }
                set { this.searchString = value; this.OnPropertyChanged("SearchString"); }
            }
            public ObservableCollection<PatientDto> Patients
            {
                get { return this.patients; }
                // HeaderText depends on the patient count, so it is notified here along with
                // Patients.
                set { this.patients = value; this.OnPropertyChanged("Patients"); this.OnPropertyChanged("HeaderText"); }
            }

            public string HeaderText
            {
                get
                {
                    // Example: one patient for smith gives 1 result found searching for "smith",
                    // while a null or empty Patients gives 0 results found.
                    return $"{(this.patients == null ? 0 : this.patients.Count)} result{(this.Patients != null && this.Patients.Count == 1 ? "" : "s")} found searching for \"{SearchString}\"";
                }
            }

            protected void OnPropertyChanged(string name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
