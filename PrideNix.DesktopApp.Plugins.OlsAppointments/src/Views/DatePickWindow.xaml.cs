/*
 * Modal picker for a day plus an hour and minute, edited through a bindable view model. Callers
 * set the start value with SetDateTime, show the window with ShowDialog, and read GetDateTime only
 * when that returns true. Send returns true, while the Close button and Escape return false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for DatePickWindow.xaml
    /// </summary>
    public partial class DatePickWindow
    {
        public Vm ViewModel { get; private set; }

        public void SetDateTime(DateTime date)
        {
            // Date keeps only the day part, while the time is held in Hour and Minute and the
            // seconds are dropped.
            ViewModel.Date = date.Date;
            ViewModel.Minute = date.Minute;
            ViewModel.Hour = date.Hour;
        }

        public DateTime GetDateTime()
        {
            // Rebuilds the value from midnight of the chosen day; Hour 14 and Minute 30 give
            // 14:30:00 on that day.
            var date = ViewModel.Date.Date;
            date = date.AddHours(ViewModel.Hour);
            date = date.AddMinutes(ViewModel.Minute);
            return date;
        }

        public DatePickWindow()
        {
            
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            DataContext = ViewModel;
            PreviewKeyDown += DatePickWindow_PreviewKeyDown;
        }

        private void DatePickWindow_PreviewKeyDown(object sender, KeyEventArgs e)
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
            // Setting DialogResult on a window shown with ShowDialog also closes it, so no Close
            // call is needed.
            DialogResult = true;
        }

        

        public class Vm : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public DateTime Date { 
                get { return this.date; }
                set { this.date = value; OnPropertyChanged("Date"); }
            }

            private int hour;
            public int Hour {
                get { return hour; }
                set
                {
                    // Out-of-range values wrap instead of clamping: stepping up from 23 gives 0,
                    // stepping down from 0 gives 23, and the day in Date does not change.
                    if (value > 23) value = 0;
                    if (value < 0) value = 23;
                    hour = value; OnPropertyChanged("Hour");
                }
            }
            private int minute;
            public int Minute {
                get { return minute; }
                set
                {
                    // Wraps the same way as Hour: 60 becomes 0 and -1 becomes 59, with no carry
                    // into the hour.
                    if (value > 59) value = 0;
                    if (value < 0) value = 59;
                    minute = value; OnPropertyChanged("Minute");
                }
            }

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Until SetDateTime runs, GetDateTime yields midnight of the current day, because Hour
            /// and Minute start at zero.
            /// </summary>
            private DateTime date = DateTime.Now;
            public Vm()
            {
                
            }
        }
    }
}
