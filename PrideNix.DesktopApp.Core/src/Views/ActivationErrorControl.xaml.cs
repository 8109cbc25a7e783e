/*
 * Backs the activation-error panel of the login window and shares that window's view model.
 * Requesting a new code sends the code held in the view model to the provider services API and
 * reports the outcome in a message box. On success it returns the window to code entry. The user
 * name link switches the window straight to manual login. Both handlers look up the owning
 * LoginStackWindow from the control's parent and do nothing if none is found.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for ActivationErrorControl.xaml
    /// </summary>
    public partial class ActivationErrorControl : UserControl
    {
        #region Constructor

        public ActivationErrorControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads and writes DataContext directly, so it yields null when the DataContext is not a
        /// LoginStackWindow.Vm; LoginStackWindow.UpdateViewModels assigns it.
        /// </summary>
        public LoginStackWindow.Vm ViewModel
        {
            get { return this.DataContext as LoginStackWindow.Vm; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Submitted Handlers

        private async void btnNewCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled while the request runs so it cannot be sent twice; the
                // finally block re-enables it even when the call throws or no parent window is
                // found.
                this.Invoke(() => btnNewCode.IsEnabled = false);
                var parent = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
                var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                
                if (parent != null)
                {
                    var result = await api.OtacResends(ViewModel.Code);
                    if (result.Ok == true)
                    {
                        MessageBox.Show(parent, "A new code as been requested, please check your e-mail address.", "Code Request", MessageBoxButton.OK, MessageBoxImage.None);
                        // Only a successful resend returns to code entry, and that state also
                        // clears the previously typed code.
                        parent.ChangeState(LoginStackWindow.LoginState.InsertCode);
                    }
                    else
                    {
                        MessageBox.Show(parent, "It wasn't possible to request a new code.", "Error Requesting code", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            finally
            {
                this.Invoke(() => btnNewCode.IsEnabled = true);
            }
        }

        private void lblUsernameLogin_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var parent = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
            if (parent != null) parent.ChangeState(LoginStackWindow.LoginState.ManualLogin);
        }

        #endregion Submitted Handlers
    }
}
