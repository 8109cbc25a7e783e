/*
 * Lets the user ask for a new one-time code after the entered one has expired, and offers a way
 * back to username login. The resend uses the code stored on the shared LoginStackWindow.Vm. On
 * success it returns the enclosing LoginStackWindow to its InsertCode state, and every screen
 * change goes through that window's ChangeState.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for CodeExpiredControl.xaml
    /// </summary>
    public partial class CodeExpiredControl : UserControl
    {
        public LoginStackWindow.Vm ViewModel { get { return DataContext as LoginStackWindow.Vm; } set { DataContext = value; } }
        public CodeExpiredControl()
        {
            InitializeComponent();
        }

        private async void btnNewCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled for the whole asynchronous request so that repeated
                // clicks cannot send several resend calls. The finally block re-enables it even
                // when the call throws.
                this.Invoke(() => btnNewCode.IsEnabled = false);
                // When no LoginStackWindow encloses this control, no request is made and the click
                // only toggles the button.
                var window = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
                if (window != null)
                {
                    var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                    var response = await api.OtacResends(this.ViewModel.Code);
                    if (response.Ok)
                    {
                        MessageBox.Show(window, "A new code as been requested, please check your e-mail address.", "Code Request");
                        window.ChangeState(LoginStackWindow.LoginState.InsertCode);
                    }
                    else
                    {
                        MessageBox.Show(window, "It wasn't possible to request a new code.", "Error Requesting code", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            finally
            {
                this.Invoke(() => btnNewCode.IsEnabled = true);
            }
        }

        private void lblUsernameLogin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var window = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
            if (window != null)
            {
                window.ChangeState(LoginStackWindow.LoginState.ManualLogin);
            }
        }
    }
}
