/*
 * Collects a star rating and free-text feedback and sends them through the feedback API, closing
 * the window only when the send succeeds.
 */
using PrideNix.DesktopApp.Core.Controllers;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for FeedbackWindow.xaml
    /// </summary>
    public partial class FeedbackWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Internal Types

        public class Vm : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Public Properties

        public Vm ViewModel { get; private set; }

        #endregion

        #region Constructor

        public FeedbackWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            this.DataContext = ViewModel;
            UpdateViewModels();
        }

        public void UpdateViewModels()
        {
        }

        #endregion

        private async void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            // Rating and text are read when the button is clicked, so the current star value and
            // text box contents are what get sent.
            int rating = this.FeedBackStars.Value; 
            string message = this.txtFeedback.Text;
            var api = ApplicationController.Instance.GetApi<Core.Api.AmSendFeedbackApi>();
            // When no feedback API is available, the click does nothing and the window stays open.
            if (api != null)
            {
                // The feedback is sent under the "Application" category; on failure the window
                // stays open without a message, so the user can try again.
                var ret = await api.SendFeedBack("Application", message, rating);
                if (ret.Ok)
                {
                    this.Close();
                }
            }
        }
    }
}
