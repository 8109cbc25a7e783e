using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// The Notifications tab: the notifications of the last week as the server keeps them, with
    /// what became of each. Loading them marks the unread ones as shown.
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class NotificationsControl : UserControl, ITabView
    {
        private static Logger _logger = new Logger(typeof(NotificationsControl));

        public PackIconMaterialKind Icon => PackIconMaterialKind.Bell;
        public string ViewId => "Notifications";
        public string TabToolTip => "Notifications";
        public int PreferedPosition => 10;

        public ObservableCollection<NotificationHistoryEntry> Notifications { get; } = new ObservableCollection<NotificationHistoryEntry>();

        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationsControl()
        {
            InitializeComponent();
            DataContext = this;
            IsVisibleChanged += (sender, e) => { if (IsVisible) Reload(); };
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private async void Reload()
        {
            var api = ApplicationController.Instance.GetRealTimeApi();
            if (api == null || ApplicationController.Instance.ConnectionData == null)
            {
                return;
            }
            try
            {
                var response = await api.GetNotificationHistory(100, DateTime.Today.AddDays(-7), null, true);
                if (response.Ok && response.Data != null)
                {
                    Notifications.Clear();
                    foreach (var entry in response.Data)
                    {
                        Notifications.Add(entry);
                    }
                    await api.MarkAllAsShown();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
