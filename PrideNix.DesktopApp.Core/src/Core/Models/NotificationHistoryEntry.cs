/*
 * Models realtime notifications and the history entries that wrap them. A Notification carries a
 * string Type and a dynamic ExpandoObject payload. GetInterfaceByNotificationType picks an
 * interface by comparing Type against the NotificationType constants, then passes the payload to
 * CastToInterface through GetDataAs. NotificationHistoryEntry holds a Notification with its state,
 * delivery date and last host, and raises PropertyChanged from most setters for bindings.
 * RealtimeNotificationAction pairs a NotificationAction with a notification id, host and user.
 */
using PrideNix.DesktopApp.Core.Utils;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace PrideNix.DesktopApp.Core.Models
{
    public class RealtimeNotificationAction
    {
        public NotificationAction Action { get; set; }
        public int RealTimeNotificationId { get; set; }
        public string Host { get; set; }
        public string UserId { get; set; }
        public bool Propagate { get; set; }
    }
    public class Notification
    {
        public string Type { get; set; }
        public ExpandoObject Data { get; set; }
        public int NotificationId { get; set; }
        public bool Hidden { get; set; }
        public string LocationId { get; set; }

        public T GetDataAs<T>()
        {
            return Data.CastToInterface<T>();
        }

        /// <summary>
        /// Type is compared by exact, case-sensitive string match, and TextMessage,
        /// MultiMediaMessage and ChatMessage all yield ITextMessage. Any other value returns null,
        /// including the other NotificationType constants and a null Type, so callers must handle a
        /// null result.
        /// </summary>
        public object GetInterfaceByNotificationType()
        {
            switch (Type)
            {
                case NotificationType.TextMessage:
                case NotificationType.MultiMediaMessage:
                {
                    return GetDataAs<ITextMessage>();
                }
                case NotificationType.NewOlsAppointment:
                {
                    return GetDataAs<INewOlsAppointment>();
                }
                case NotificationType.AppointmentConfirmation:
                {
                    return GetDataAs<IAppointmentConfirmation>();
                }
                case NotificationType.ChatMessage:
                {
                    return GetDataAs<ITextMessage>();
                }
                default:
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Kept as const strings so they can serve as switch case labels; the protected constructor
    /// blocks direct instantiation but still allows subclassing.
    /// </summary>
    public class NotificationType
    {
        public const string TextMessage = "TextMessage";
        public const string ChatMessage = "ChatMessage";
        public const string MultiMediaMessage = "MultiMediaMessage";
        public const string NewOlsAppointment = "NewOlsAppointment";
        public const string AppointmentConfirmation = "AppointmentConfirmation";
        public const string PersonManualChange = "PersonManualChange";
        public const string Typing = "Typing";
        public const string ChangeStatus = "ChangeStatus";
        /// <summary>
        /// The string value differs from the constant name, so incoming Type values must carry
        /// "PreferencesChangeNotification", not "PatientPreferences".
        /// </summary>
        public const string PatientPreferences = "PreferencesChangeNotification";
        public const string CallNotification = "CallNotification";
        public const string MeldaniaNotification = "MeldaniaEligibleAppointmentNotification";

        protected NotificationType()
        {
        }
    }

    public class NotificationHistoryEntry : INotifyPropertyChanged
    {
        private int _id;
        private NotificationState _state;
        /// <summary>
        /// Typed as object, so any value may be stored here; it is set on its own and is not kept
        /// in step with Content.Type.
        /// </summary>
        private object _notificationType;
        private DateTime _deliveryDate;
        private string _lastRelevantHost;
        private Notification _content;

        /// <summary>
        /// Unlike the other properties, setting Id raises no PropertyChanged, so bound views do not
        /// refresh when only the id changes.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public NotificationState State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged();
            }
        }

        public object NotificationType
        {
            get { return _notificationType; }
            set
            {
                _notificationType = value;
                OnPropertyChanged();
            }
        }

        public DateTime DeliveryDate
        {
            get { return _deliveryDate; }
            set
            {
                _deliveryDate = value;
                OnPropertyChanged();
            }
        }

        public string LastRelevantHost
        {
            get { return _lastRelevantHost; }
            set
            {
                _lastRelevantHost = value;
                OnPropertyChanged();
            }
        }

        public Notification Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged();
            }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
