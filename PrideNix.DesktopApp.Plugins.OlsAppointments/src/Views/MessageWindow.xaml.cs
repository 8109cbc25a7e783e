/*
 * Modal prompt for a free-text message. Callers show it with ShowDialog and read ViewModel.Message
 * only when that returns true. Send sets the result to true, while the Close button and Escape
 * leave it false, so a cancelled prompt leads the caller to send nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow
    {
        /// <summary>
        /// Set as the window's DataContext in the constructor, so the XAML edits Message through
        /// this object.
        /// </summary>
        public Vm ViewModel { get; private set; }
        private OlsAppointment OlsAppointment { get; set; }
        
        public MessageWindow()
        {
            
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            DataContext = ViewModel;
            PreviewKeyDown += MessageWindow_PreviewKeyDown;
        }

        private void MessageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        public class Vm : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Starts empty, so confirming without typing hands the caller an empty string rather
            /// than null.
            /// </summary>
            private string message = "";
            public string Message {
                get { return message; }
                set
                {
                    message = value; OnPropertyChanged("Message");
                }
            }

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
            
            public Vm()
            {
                
            }
        }
    }
}
