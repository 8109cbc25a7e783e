/*
 * Shows a form bound to a new PredefinedMessage, which is also its DataContext. The Add button
 * only closes the window, so whatever was typed stays readable through ViewModel after it closes.
 */
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for AddPredefinedMessageWindow.xaml
    /// </summary>
    public partial class AddPredefinedMessageWindow : MahApps.Metro.Controls.MetroWindow
    {
        public AddPredefinedMessageWindow()
        {
            InitializeComponent();
            ViewModel = new PredefinedMessage();
            DataContext = ViewModel;
        }
        /// <summary>
        /// Setting a new view model also rebinds DataContext, so the form always edits the object
        /// this property returns.
        /// </summary>
        public PredefinedMessage ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                DataContext = value;
            }
        }
        private PredefinedMessage viewModel;

        private void BtnAddMessage_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
