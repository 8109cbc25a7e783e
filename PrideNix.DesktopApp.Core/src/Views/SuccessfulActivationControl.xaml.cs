/*
 * Closes the login window from the success screen, reporting the outcome through the window's
 * DialogResult and LoginResult.
 */
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for SuccessfulActivationControl.xaml
    /// </summary>
    public partial class SuccessfulActivationControl : UserControl
    {
        public LoginStackWindow.Vm ViewModel { get { return DataContext as LoginStackWindow.Vm; } set { DataContext = value; } }

        public SuccessfulActivationControl()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Invoke(() => btnLogin.IsEnabled = false);

                // If no LoginStackWindow encloses this control, the click does nothing beyond
                // toggling the button.
                var parentwindow = TreeHelper.TryFindParent<LoginStackWindow>(this.Parent);
                if (parentwindow != null)
                {
                    // DialogResult is true only when a connection is stored on the view model,
                    // while LoginResult is Ok either way. WPF allows setting DialogResult only on
                    // a window opened with ShowDialog.
                    parentwindow.DialogResult = this.ViewModel.ConnectionData != null;
                    parentwindow.LoginResult = LoginStackWindow.LoginResultEnum.Ok;
                    parentwindow.Close();
                }
            }
            finally
            {
                this.Invoke(() => btnLogin.IsEnabled = true);
            }

        }
    }
}
