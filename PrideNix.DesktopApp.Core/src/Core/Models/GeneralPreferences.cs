using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    /// <summary>
    /// Preferences mapped by their camelCase property names with no attributes, so renaming a
    /// property changes its JSON key.
    /// </summary>
    public class GeneralPreferences
    {
        /// <summary>
        /// Some of these preferences are not documented here, and nothing in this file explains
        /// their meaning.
        /// </summary>
        public bool acceptMobileNotifications { get; set; }
        public bool remember { get; set; }
        /// <summary>
        /// customized number of line per search screen
        /// </summary>
        public int linesPerPage { get; set; }
        /// <summary>
        /// true : reminders enabled, false : reminders disabled
        /// </summary>
        public bool reminders { get; set; }
        /// <summary>
        /// true : subject enabled, false : subject disabled
        /// </summary>
        public bool subject { get; set; }
        /// <summary>
        /// true : colorHeaderListTitle enabled, false : colorHeaderListTitle disabled
        /// </summary>
        public bool colorHeaderListTitle { get; set; }
        public bool phoneCall { get; set; }
        public bool phoneCallDisplayNumber { get; set; }
        /// <summary>
        /// true : patientRequest enabled, false : patientRequest disabled
        /// </summary>
        public bool patientRequest { get; set; }
        /// <summary>
        /// true : bookDays enabled, false : bookDays disabled
        /// </summary>
        public bool bookDays { get; set; }
        /// <summary>
        /// Plain int whose allowed values are not defined here; it is 0 when absent.
        /// </summary>
        public int returnScheduleMode { get; set; }
        /// <summary>
        /// true : overlap enabled, false : overlap disabled
        /// </summary>
        public bool overlap { get; set; }
        public bool headerDisplayId { get; set; }
        public bool headerDisplayName { get; set; }
        public bool headerLowerCase { get; set; }
        /// <summary>
        /// String even though the name suggests a count; its format is not checked here.
        /// </summary>
        public string headerMaxCar { get; set; }
        public bool cancelAppointment { get; set; }
        public bool showPet { get; set; }
        public bool petPageInTabs { get; set; }
        /// <summary>
        /// These OLS and status values are strings whose allowed values are not defined here.
        /// </summary>
        public string olsAuthorized { get; set; }
        public string olsMode { get; set; }
        public string olsDelSupport { get; set; }
        public string emailStatus { get; set; }
        public string textStatus { get; set; }
        public string phoneStatus { get; set; }
        public int displayByColumn { get; set; }
        /// <summary>
        /// Null when absent from the JSON; it is not created by default.
        /// </summary>
        public MobileAppSoftwareParams mobileAppSoftwareParams { get; set; }
        /// <summary>
        /// Mobile app notification settings
        /// </summary>
        public GeneralNotificationSettings notificationSettings { get; set; }
    }

    public class GeneralNotificationSettings
    {
        /// <summary>
        /// true show AppointmentConfirmation notifications, false hide AppointmentConfirmation notifications
        /// </summary>
        public bool showAppointmentConfirmationNotifications { get; set; }
        
        /// <summary>
        /// true show NewOlsAppointment notifications, false hide NewOlsAppointment notifications
        /// </summary>
        public bool showNewOlsAppointmentNotifications { get; set; }
        
        /// <summary>
        /// Unlike the neighbouring bools, this is a three way choice; it is meant for
        /// ChatPreferences.CheckAvailability. An absent value deserialises as the enum's 0 value.
        /// </summary>
        public ChatAvailabilityType showTextMessageNotifications { get; set; }


        /// <summary>
        /// true show ChatMessage notifications, false hide ChatMessage notifications
        /// </summary>
        public bool showChatMessageNotifications { get; set; }
    }
    
    public class MobileAppSoftwareParams
    {
        public string software { get; set; }

        public bool allowProviderSelection { get; set; }

        public bool scheduleDisplaySettingsVisibility { get; set; }
    }
}
