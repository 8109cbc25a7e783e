/*
 * Signs in with a username and password through ApplicationController.LoginAsync. On success it
 * marks the enclosing LoginStackWindow's result as Ok and closes it; otherwise it shows an error
 * under the form.
 */
using PrideNix.DesktopApp.Core.Controllers;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for UsernameLoginControl.xaml
    /// </summary>
    public partial class UsernameLoginControl : UserControl
    {
        public UsernameLoginControl()
        {
            InitializeComponent();
        }
        public LoginStackWindow.Vm ViewModel { get { return DataContext as LoginStackWindow.Vm; } set { DataContext = value; } }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled during the awaited login so the form cannot be submitted twice. The
                // finally block turns it back on even if LoginAsync throws.
                this.Invoke(() => btnLogin.IsEnabled = false);
                string username = txtUsername.Text;
                string password = txtPassword.Password;

                // Clears any earlier error before the new attempt.
                txtError.Dispatcher.Invoke(() => txtError.Text = "");
                bool validlogin = await ApplicationController.Instance.LoginAsync(txtUsername.Text, txtPassword.Password);
                if (validlogin)
                {
                    var parentwindow = this.TryFindParent<LoginStackWindow>();
                    parentwindow.LoginResult = LoginStackWindow.LoginResultEnum.Ok;
                    parentwindow.Close();
                }
                else
                {
                    // The message is shown in place and the window stays open for another try.
                    txtError.Text = "Invalid Username or Password";
                }
            }
            finally
            {
                this.Invoke(() => btnLogin.IsEnabled = true);
            }
        }
    }
}
