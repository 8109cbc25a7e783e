/*
 * Finishes the one-time code login. It sends the option the user selected, together with the
 * stored code, to OtacConnections. When that succeeds, it logs the application in with the
 * returned UID and base URL. The enclosing LoginStackWindow's view model supplies the inputs, and
 * its ChangeState moves to Done after a successful call or to ConfirmEmailError otherwise.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using MahApps.Metro.Controls;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for EMailConfirmationControl.xaml
    /// </summary>
    public partial class EMailConfirmationControl : UserControl
    {
        public LoginStackWindow.Vm ViewModel { get { return DataContext as LoginStackWindow.Vm; } set { DataContext = value; } }
        public EMailConfirmationControl()
        {
            InitializeComponent();
        }

        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Invoke(() => btnConfirm.IsEnabled = false);

                var window = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
                var selectedOption = window.ViewModel.SelectedOption;
                var code = window.ViewModel.Code;
                // Cleared before the request, so afterwards ConnectionData is non-null only when
                // LoginByUIdAsync succeeded during this click.
                ViewModel.ConnectionData = null; //deal with null
                // A blank code sends nothing and leaves the screen unchanged.
                if (!string.IsNullOrWhiteSpace(code))
                {
                    var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                    var response = await api.OtacConnections(selectedOption, code);
                    if (response.Ok)
                    {
                        ViewModel.Uid = response.Data.Uid;
                        var loggedIn = await ApplicationController.Instance.LoginByUIdAsync(response.Data.Uid, response.Data.BaseUrl);
                        if (loggedIn)
                        {
                            ViewModel.ConnectionData = ApplicationController.Instance.ConnectionData;
                        }

                        // Reached whether or not the login by UID succeeded. The outcome is
                        // carried only by ConnectionData being set or null.
                        window.ChangeState(LoginStackWindow.LoginState.Done);
                    }
                    else
                    {
                        window.ChangeState(LoginStackWindow.LoginState.ConfirmEmailError);
                    }
                }
            }
            finally
            {
                this.Invoke(() => btnConfirm.IsEnabled = true);
            }
        }
    }
}
