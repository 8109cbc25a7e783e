/*
 * Lists notification history entries fetched from the real-time API and opens what a row refers
 * to. The list is refreshed on the reload button and each time the control becomes visible; after
 * a successful fetch every shown notification is marked as shown on the server. A double click
 * dispatches on the notification's Type: patient preferences go to a controller, "RxRefill" is
 * raised as an application event, and message types resolve a person id through the chat
 * controller before the patient is fetched. Both handlers catch and log every exception, so a
 * failure leaves the tab as it was.
 */
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// The Notifications tab: the notifications of the last week as the server keeps them, with
    /// what became of each. Loading them marks the unread ones as shown; a double click opens what
    /// the notification is about, through the plugin that handles its type.
    /// </summary>
    [ApplicationView(UILocation = "MainTabControl")]
    public partial class NotificationsControl : UserControl, ITabView
    {
        /// <summary>
        /// Shared by all instances; the only place errors from Reload and the double click handler
        /// are recorded.
        /// </summary>
        private static Logger _logger = new Logger(typeof(NotificationsControl));

        public PackIconMaterialKind Icon => PackIconMaterialKind.Bell;
        public string ViewId => "Notifications";
        public string TabToolTip => "Notifications";
        public int PreferedPosition => 10;

        /// <summary>
        /// Cleared and refilled only when a fetch succeeds with data, so a failed reload keeps the
        /// previous entries.
        /// </summary>
        public ObservableCollection<NotificationHistoryEntry> Notifications { get; } = new ObservableCollection<NotificationHistoryEntry>();

        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationsControl()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, such as
            // Notifications.
            DataContext = this;
            // Hiding the control does nothing; only a change to visible triggers a fetch.
            IsVisibleChanged += (sender, e) => { if (IsVisible) Reload(); };
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private async void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A missing row, item or content gives null here, and a null Type matches no case
            // below, so nothing happens.
            var notification = ((sender as DataGridRow)?.Item as NotificationHistoryEntry)?.Content;
            try
            {
                switch (notification?.Type)
                {
                    case NotificationType.PatientPreferences:
                        // If no controller is registered under that name, the null-conditional
                        // call skips the details.
                        ApplicationController.Instance.GetControllerAs<IPreferenceChangeController>("PatientPreferencesController")?.ShowPreferenceNotificationDetails(notification);
                        break;
                    case "RxRefill":
                        ApplicationController.Instance.FireApplicationEvent(this, new ApplicationEventArgs<System.Dynamic.ExpandoObject>("OpenRxRefill", notification.Data));
                        break;
                    case NotificationType.TextMessage:
                    case NotificationType.ChatMessage:
                    case NotificationType.MultiMediaMessage:
                        var chat = ApplicationController.Instance.GetControllerAs<IChatController>("ChatController");
                        // With no chat controller, or no person found for the message's
                        // CommunicationId, personId stays null and no patient is opened.
                        var personId = chat == null ? null : await chat.GetPersonIdFromCommunicationId(notification.GetDataAs<ITextMessage>().CommunicationId);
                        if (personId != null)
                        {
                            // The patient lookup task is handed to the main window without being
                            // awaited here.
                            ApplicationController.Instance.MainWindow.ShowPrepareAction(ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(personId));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private async void Reload()
        {
            var api = ApplicationController.Instance.GetRealTimeApi();
            // Without an API or connection data the list is left untouched, with no error logged.
            if (api == null || ApplicationController.Instance.ConnectionData == null)
            {
                return;
            }
            try
            {
                // Asks for at most 100 entries starting seven days before today's midnight; called
                // on a Wednesday afternoon, that is from the previous Wednesday at 00:00.
                var response = await api.GetNotificationHistory(100, DateTime.Today.AddDays(-7), null, true);
                if (response.Ok && response.Data != null)
                {
                    Notifications.Clear();
                    foreach (var entry in response.Data)
                    {
                        Notifications.Add(entry);
                    }
                    // Runs only after the list is filled from a good response, so a refused or
                    // failed fetch marks nothing as shown.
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
