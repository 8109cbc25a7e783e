/*
 * Dialog that collects a replacement text for each placeholder key. The caller passes keys with
 * their labels to AddReplacementItemRange. Each pair becomes a ReplacementItem with empty Text,
 * listed in the view model for editing. Done sets DialogResult to true; when the window is shown
 * with ShowDialog, this closes it and makes ShowDialog return true.
 */
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for PredefinedMessageHelper.xaml
    /// </summary>
    public partial class PredefinedMessageHelper : MahApps.Metro.Controls.MetroWindow
    {
        public Vm ViewModel { get; set; }

        public PredefinedMessageHelper()
        {
            InitializeComponent();
            ViewModel = new Vm();
            DataContext = ViewModel;
        }

        /// <summary>
        /// A null dictionary is ignored. Items are appended rather than replaced, so calling twice
        /// adds the keys twice. For example, {"name": "Patient name"} becomes Key "name", Label
        /// "Patient name", Text "".
        /// </summary>
        public void AddReplacementItemRange(Dictionary<string, string> items)
        {
            if (items != null)
            {
                foreach (var key in items.Keys)
                {
                    ViewModel.ReplacementItems.Add(new ReplacementItem
                    {
                        Label = items[key],
                        Key = key,
                        Text = string.Empty
                    });
                }
            }

        }
        private void BtnDone(object sender, RoutedEventArgs e)
        {
            // WPF accepts DialogResult only on a window opened with ShowDialog, and throws
            // InvalidOperationException otherwise.
            DialogResult = true;
        }

        public class Vm
        {
            public Vm()
            {
                ReplacementItems = new ObservableCollection<ReplacementItem>();
            }
            public ObservableCollection<ReplacementItem> ReplacementItems { get; set; }

        }

        /// <summary>
        /// A plain class without change notification, so changes made to Text in code after the
        /// dialog is shown do not reach the view.
        /// </summary>
        public class ReplacementItem
        {
            public string Label { get; set; }
            public string Key { get; set; }
            public string Text { get; set; }
        }
    }

}
