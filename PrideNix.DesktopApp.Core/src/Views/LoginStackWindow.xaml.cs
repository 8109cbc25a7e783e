/*
 * Hosts the login and activation flow as a stack of six user controls laid over one another, of
 * which ChangeState makes exactly one visible. All six share one Vm, so a value written by one
 * panel, such as the entered code, can be read by the others, and panels move the flow by calling
 * ChangeState on this window. ShowLoginDialog shows the window modally and returns LoginResult,
 * which starts as Canceled. The Vm turns a challenge response into a list of single-choice e-mail
 * options and also carries the code, the connection data and the login outcome.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for LoginStackWindow.xaml
    /// </summary>
    public partial class LoginStackWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Internal Types

        /// <summary>
        /// Shared view model for every panel of the login stack; UpdateViewModels assigns it to
        /// each of them.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            #region SelectableOption Class [Nested]

            /// <summary>
            /// Wraps one challenge option and holds a reference to the shared option list, so
            /// selecting one option deselects all the others.
            /// </summary>
            public class SelectableOption : INotifyPropertyChanged
            {
                #region Fields

                private ChallengesEMails option;
                /// <summary>
                /// Kept as a field so the setter can update sibling items directly; going through
                /// their IsSelected property would loop over the list again for each sibling.
                /// </summary>
                public bool isSelected = false;

                #endregion Fields

                #region Properties

                public ChallengesEMails Option { get => option; set { option = value; OnPropertyChanged(); } }

                public bool IsSelected
                {
                    get { return this.isSelected; }
                    set
                    {
                        isSelected = value;
                        // Example: with A, B and C in the list and A selected, setting
                        // B.IsSelected to true leaves A false, B true and C false and notifies all
                        // three; setting it to false clears all of them. Options must be assigned
                        // before the setter runs.
                        foreach (var item in Options)
                        {
                            item.isSelected = item == this ? value : false;
                            item.OnPropertyChanged("IsSelected");
                        }
                        // This item is notified once more here, after the loop has already
                        // notified it.
                        OnPropertyChanged("IsSelected");
                    }
                }

                public IList<SelectableOption> Options { get; set; }

                #endregion Properties

                #region Events

                public event PropertyChangedEventHandler PropertyChanged;

                #endregion Events

                #region Protected Methods

                protected void OnPropertyChanged([CallerMemberName] string name = null)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }

                #endregion Protected Methods
            }
		#endregion SelectableOption Class [Nested]

		#region Fields

            private ChallengesResponse _ChallengesResponse;
            private ObservableCollection<SelectableOption> _Options;
            private ConnectionData _ConnectionData;

		#endregion Fields

		#region Events

            public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Properties

            public ChallengesResponse ChallengesResponse
            {
                get => _ChallengesResponse;

                set
                {
                    _ChallengesResponse = value;
                    // Assigning a response rebuilds the option list from scratch, so earlier
                    // selections are dropped; each new item references the new collection, and the
                    // response's Options must not be null.
                    Options = new ObservableCollection<SelectableOption>();
                    foreach (var item in _ChallengesResponse.Options)
                    {
                        Options.Add(new SelectableOption { Option = item, Options = Options });
                    }
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<LoginStackWindow.Vm.SelectableOption> Options { get => _Options; set { _Options = value; OnPropertyChanged(); } }

            /// <summary>
            /// A plain auto-property with no notification; the panels read and write it directly.
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// Returns the Value of the first selected option, or null when none is selected;
            /// Options must already be built by assigning ChallengesResponse.
            /// </summary>
            public string SelectedOption
            {
                get
                {
                    foreach (var item in Options)
                    {
                        if (item.isSelected == true)
                        {
                            return item.Option.Value;
                        }
                    }
                    return null;
                }
            }
            /// <summary>
            /// LoginOk and Uid raise no change notifications, so bindings do not refresh when they
            /// change.
            /// </summary>
            public bool LoginOk { get; set; }
            public string Uid { get; set; }
            public ConnectionData ConnectionData { get => _ConnectionData; set { _ConnectionData = value; OnPropertyChanged(); } }
            #endregion Properties

            #region Methods
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            #endregion Methods

        }

        #endregion Internal Types

        #region Events



        #endregion Events

        #region Enums
        public enum LoginResultEnum
        {
            Ok,
            NotOk,
            Canceled
        }
        public enum LoginState
        {
            InsertCode,
            ConfirmEmail,
            ConfirmEmailError,
            CodeError,
            InvalidCode,
            RequestNewCode,
            Done,
            ManualLogin
        }
        #endregion

        #region Constructors

        public LoginStackWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            this.DataContext = ViewModel;
            // Canceled is the default, so closing the window without completing the flow reports
            // Canceled to ShowLoginDialog.
            LoginResult = LoginResultEnum.Canceled;
            this.Loaded += LoginStackWindow_Loaded;
            // Each panel gets the shared view model before the first state is shown.
            UpdateViewModels();
            // Activation by code is shown first; the user name login is reached from its link.
            ChangeState(LoginState.InsertCode);
        }

        #endregion Constructors

        #region Properties

        public LoginStackWindow.Vm ViewModel { get; private set; }
        public LoginResultEnum LoginResult { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// ShowDialog blocks until the window closes, so LoginResult is read only after whatever
        /// the flow set it to.
        /// </summary>
        public LoginResultEnum ShowLoginDialog()
        {
            ShowDialog();
            return LoginResult;
        }

        #endregion Public Methods

        #region Event Handlers

        private void LoginStackWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, focus moves to the next focusable element and the window is brought to
            // the front through its native handle, which exists only after the window has been
            // shown.
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                this.MoveFocus(new TraversalRequest(
                    FocusNavigationDirection.Next));
                PrideNix.DesktopApp.Core.Utils.WindowUtils.ActivateWindow(new WindowInteropHelper(this).Handle);
            });
        }

        public void UpdateViewModels()
        {
            // All six panels receive the same instance, which is how they share the code, options
            // and connection data.
            ucActivationErrorControl.ViewModel = ViewModel;
            ucCodeExpiredControl.ViewModel = ViewModel;
            ucCodeLoginControl.ViewModel = ViewModel;
            ucEMailConfirmationControl.ViewModel = ViewModel;
            ucSuccessfulActivationControl.ViewModel = ViewModel;
            ucUsernameLoginControl.ViewModel = ViewModel;
        }

        /// <summary>
        /// Hides every panel except the one given; a control outside the list hides all six, and
        /// Hidden rather than Collapsed keeps the layout size of each panel.
        /// </summary>
        public void ActivateControl(UserControl ctrl)
        {
            foreach (var item in new UserControl[] { ucActivationErrorControl, ucCodeExpiredControl, ucCodeLoginControl, ucEMailConfirmationControl, ucSuccessfulActivationControl, ucUsernameLoginControl })
            {
                if (item == ctrl)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Hidden;
                }
            }
        }

        public void ChangeState(LoginState state)
        {
            // InvalidCode and RequestNewCode both show the code-expired panel, while CodeError
            // changes nothing and leaves the current panel in place.
            switch (state)
            {
                case LoginState.InsertCode:
                    // The code field is cleared before the panel is shown, so returning to code
                    // entry starts empty.
                    ucCodeLoginControl.ClearCode();
                    ActivateControl(ucCodeLoginControl);
                    break;
                case LoginState.ConfirmEmail:
                    ActivateControl(ucEMailConfirmationControl);
                    break;
                case LoginState.ConfirmEmailError:
                    ActivateControl(ucActivationErrorControl);
                    break;
                case LoginState.CodeError:
                    break;
                case LoginState.InvalidCode:
                    ActivateControl(ucCodeExpiredControl);
                    break;
                case LoginState.RequestNewCode:
                    ActivateControl(ucCodeExpiredControl);
                    break;
                case LoginState.Done:
                    ActivateControl(ucSuccessfulActivationControl);
                    break;
                case LoginState.ManualLogin:
                    ActivateControl(ucUsernameLoginControl);
                    break;
            }
        }
        #endregion Event Handlers
    }
}
