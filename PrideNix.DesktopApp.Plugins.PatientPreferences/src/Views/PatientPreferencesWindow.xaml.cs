/*
 * Shows one patient's preference change in a dialog and offers a jump to that patient's record.
 * Setting PatientPreference on the nested view model splits the change entries. Entries whose new
 * value reads as Accept or Do Not Accept, ignoring spaces and case, go into the sorted
 * SimpleChanges list and into GroupChanges, which collects property names per new-value text.
 * Every other entry goes to Changes. The client button fetches the patient through the provider
 * services API, closes this window on success, and hands the result to the main window's prepare
 * action.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.PatientPreferences.Models;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for PatientPreferencesWindow.xaml
    /// </summary>
    public partial class PatientPreferencesWindow : MetroWindow
    {

        public Vm ViewModel { get; private set; }

        /// <summary>
        /// Callers set the change after construction; the view model setter rebuilds all
        /// collections and raises notifications.
        /// </summary>
        public void SetPatientPreference(IPatientPreferenceChange patientPreference)
        {
            this.ViewModel.PatientPreference = patientPreference;
        }

        public PatientPreferencesWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ViewModel = new Vm();
            this.DataContext = this.ViewModel;
            // PreviewKeyDown sees Escape before focused child controls can handle it, so Escape
            // closes the window from anywhere inside it.
            this.PreviewKeyDown += PatientPreferencesWindow_PreviewKeyDown;
        }

        private void PatientPreferencesWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public class Vm : INotifyPropertyChanged
        {

            private IPatientPreferenceChange _patientPreference;
            public IPatientPreferenceChange PatientPreference
            {
                get
                {
                    return this._patientPreference;
                }
                set
                {
                    // Stored before the collections are rebuilt and before the header
                    // notification, because WindowHeader reads this field.
                    this._patientPreference = value;
                    this.TreatPreferences(value);
                    this.OnPropertyChanged("PatientPreference");
                    this.OnPropertyChanged("WindowHeader");
                }
            }


            public class GroupPatientPreferenceChange
            {
                public string Change { get; set; }

                public List<string> Properties { get; set; }

                /// <summary>
                /// Joins the property names for display; for example, Phone and Email give "Phone,
                /// Email". Returns an empty string when the list is null.
                /// </summary>
                public string StrProperties
                {
                    get
                    {
                        if (this.Properties != null)
                            return string.Join(", ", this.Properties);
                        return string.Empty;
                    }
                }
            }


            /// <summary>
            /// Forwards every property read and write to the wrapped entry, so edits land on the
            /// underlying object, and adds the Accept flag and an ordering.
            /// </summary>
            public class SimplePatientPreferenceChangeData : IPatientPreferenceChangeData, IComparable
            {
                private IPatientPreferenceChangeData data;

                public string Property { get { return this.data.Property; } set { this.data.Property = value; } }

                public string OriginalValue { get { return this.data.OriginalValue; } set { this.data.OriginalValue = value; } }

                public string NewValue { get { return this.data.NewValue; } set { this.data.NewValue = value; } }


                public SimplePatientPreferenceChangeData(IPatientPreferenceChangeData data)
                {
                    this.data = data;
                }

                public bool Accept
                {
                    get
                    {
                        // Spaces are removed before a case-insensitive compare, so "accept" counts
                        // as true. "Do Not Accept" becomes "DoNotAccept" and gives false.
                        var value = this.data.NewValue.Replace(" ", String.Empty);
                        bool ret = false;
                        if (string.Equals(value, "Accept", StringComparison.InvariantCultureIgnoreCase))
                            ret = true;
                        return ret;
                    }
                }

                public override bool Equals(object obj)
                {
                    var data = obj as SimplePatientPreferenceChangeData;
                    if (data != null)
                    {
                        // Two wrappers are equal when they agree on Accept and on Property, using
                        // ordinal string equality; the original and new values play no part.
                        return this.Accept == data.Accept && string.Equals(Property, data.Property);
                    }
                    return base.Equals(obj);
                }

                public int CompareTo(object obj)
                {
                    var data = obj as SimplePatientPreferenceChangeData;
                    if (data == null)
                        return 1;
                    // Negating Accept puts accepted entries first, because false sorts before
                    // true; ties are settled by Property order.
                    int? result = (!Accept).CompareTo(!data.Accept);
                    if (result == 0)
                        result = Property?.CompareTo(data.Property);
                    // When this Property is null, the null-conditional gives null and the result
                    // becomes 1, placing this entry after the other.
                    return result ?? 1;
                }
            }


            public ObservableCollection<GroupPatientPreferenceChange> GroupChanges { get; set; }

            public ObservableCollection<IPatientPreferenceChangeData> Changes { get; set; }

            public ObservableCollection<SimplePatientPreferenceChangeData> SimpleChanges { get; set; }

            private void TreatPreferences(IPatientPreferenceChange data)
            {
                // Each call replaces the collections with new instances instead of clearing them,
                // so bindings must pick up the new objects.
                GroupChanges = new ObservableCollection<GroupPatientPreferenceChange>();

                var simple = new List<SimplePatientPreferenceChangeData>();

                SimpleChanges = new ObservableCollection<SimplePatientPreferenceChangeData>();
                Changes = new ObservableCollection<IPatientPreferenceChangeData>();

                var dict = new Dictionary<string, GroupPatientPreferenceChange>();

                if (data != null)
                {
                    foreach (var change in data.Changes)
                    {
                        // Blank values are overwritten in the source entry itself; this also makes
                        // NewValue non-null before the Replace below.
                        if (string.IsNullOrWhiteSpace(change.OriginalValue))
                        {
                            change.OriginalValue = "(none entered)";
                        }
                        if (string.IsNullOrWhiteSpace(change.NewValue))
                        {
                            change.NewValue = "(none entered)";
                        }
                        var value = change.NewValue.Replace(" ", String.Empty);
                        if (string.Equals(value, "Accept", StringComparison.InvariantCultureIgnoreCase)
                          || string.Equals(value, "DoNotAccept", StringComparison.InvariantCultureIgnoreCase))
                        {
                            simple.Add(new SimplePatientPreferenceChangeData(change));
                            // Groups are keyed by the raw NewValue, with spaces and case kept, so
                            // "Accept" and "accept" form two groups even though both pass the test
                            // above.
                            if (!dict.ContainsKey(change.NewValue))
                            {
                                var g = new GroupPatientPreferenceChange()
                                {
                                    Properties = new List<string>()
                                };
                                g.Properties.Add(change.Property);
                                g.Change = change.NewValue;
                                // GroupChanges keeps the order in which each distinct value first
                                // appears.
                                GroupChanges.Add(g);
                                dict.Add(change.NewValue, g);
                            }
                            else
                            {
                                dict[change.NewValue].Properties.Add(change.Property);
                            }
                        }
                        else
                        {
                            // Entries with any other new value, including the "(none entered)"
                            // placeholder, are listed unwrapped.
                            Changes.Add(change);
                        }
                    }
                }
                // Sorts with CompareTo: for example, Accept on Phone, Do Not Accept on Email and
                // Accept on Address come out as Address, Phone, Email.
                simple.Sort();
                foreach (var v in simple)
                {
                    SimpleChanges.Add(v);
                }

                this.OnPropertyChanged(nameof(GroupChanges));
                this.OnPropertyChanged(nameof(Changes));

            }

            public string WindowHeader
            {
                get
                {
                    // Formats the header as "Last, First Preferences Change" from the current
                    // preference.
                    return this.PatientPreference.LastName + ", " + this.PatientPreference.FirstName + " Preferences Change";
                }
            }


            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private async void btnClient_Click(object sender, RoutedEventArgs e)
        {
            var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();

            // Does nothing when the change carries no PersonId.
            if (!string.IsNullOrEmpty(ViewModel.PatientPreference.PersonId))
            {
                var ret = await api.GetPatientAsync(ViewModel.PatientPreference.PersonId);
                if (ret.Ok && ret.Data != null)
                {
                    this.Close();

                    var window = Application.Current.MainWindow as IMainWindow;

                    // Wraps the result already received in a task, because ShowPrepareAction is
                    // given a task; the lambda does no further work.
                    var envelopeRetTask = Task.Run(() =>
                    {

                        return ret;
                    });

                    window.ShowPrepareAction(envelopeRetTask, null);
                }
                else
                {
                    // Shows the API's message over this window, which stays open so the user can
                    // try again or close it.
                    MessageBox.Show(this, ret.Message, "Client Lookup Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
