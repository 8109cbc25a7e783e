using System;
using System.Linq;

namespace PrideNix.DesktopApp.Core.Models
{
    /// <summary>
    /// Holder for the service's enumerations; the private constructor keeps it from being
    /// instantiated.
    /// </summary>
    public class ClientEnumerators
    {
        private ClientEnumerators()
        { }

        /// <summary>
        /// None is 0, so an unset or missing value reads as None rather than All.
        /// </summary>
        public enum EvenTimeFilter
        {
            None = 0,
            All,
            Upcoming,
            Past,
        }

        /// <summary>
        /// Numbers are explicit because they match appointment status codes exchanged with the
        /// service; keep each existing value as it is.
        /// </summary>
        public enum ApptStatus
        {
            Initial = 0,
            Scheduled = 1,
            TreatmentPlan = 2,
            Completed = 3,
            OutOfTheOffice = 4,
            Canceled = 5,
            Confirmed = 6,
            Missed = 7,
            Rescheduled = 8,
            BookedOnLine = 9,
            RequestPending = 10,
            Recall = 11,
        }

        /// <summary>
        /// Enumeration to determine how the email will try to be delivered
        /// </summary>
        public enum Support
        {
            /// <summary>
            /// Use emails as the only way to send an communication 
            /// </summary>
            email = 0,

            /// <summary>
            /// Use text messages as the only way to send an communication 
            /// </summary>
            textMessage = 1,

            /// <summary>
            /// Use the website as the only way to send an communication 
            /// </summary>
            Website = 2,

            /// <summary>
            /// Use a phone call as the only way to send an communication 
            /// </summary>
            phoneCall = 3,

            /// <summary>
            /// Use a Cell Phone Call as the only way to send an communication 
            /// </summary>
            cellPhoneCall = 4,

            /// <summary>
            /// reserve for new Delivery Method
            /// </summary>
            other = 5,

            /// <summary>
            /// Use a Template defined in PrideNix as Content of the message communication 
            /// </summary>
            practiceTemplate = 6,

            /// <summary>
            /// Use a postcard as the only way to send an communication 
            /// </summary>
            Postcard = 7,
            /// <summary>
            /// Placeholders that hold numbers 8 to 16 so that MultiMedia stays at 17; removing or
            /// reordering them would shift values that are sent over the wire.
            /// </summary>
            unused1 = 8,
            unused2 = 9,
            unused3 = 10,
            unused4 = 11,
            unused5 = 12,
            unused6 = 13,
            unused7 = 14,
            unused8 = 15,
            unused9 = 16,
            /// <summary>
            /// Explicitly 17, matching the service's code for multimedia delivery.
            /// </summary>
            MultiMedia = 17,
        }

        /// <summary>
        /// Delivery result codes; each number is part of the exchange with the service, so new
        /// codes go at the end and existing values stay fixed.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// 0 is success, so a default or uninitialised Status reads as ok.
            /// </summary>
            ok = 0,
            emailNoExisting = 1,
            smtpError = 2,
            wrongNumber = 3,
            OtherProblem = 4,
            accountUnknown = 5,
            accountCreditInsufficient = 6,
            currentSettingDoNotAllow = 7,
            invalidEmail = 8,
            noneSmsPhone = 9,
            userOptOut = 10,
            invalidPerson = 11,
            invalidPhone = 12,
            unknonwCarrier = 13,
            invalidSMSGateway = 14,
            invalidNotificationRecipient = 15,
            /// <summary>
            /// Values 16 to 28 and 47 to 51 describe the progress and results of phone calls.
            /// </summary>
            phonePosted = 16,
            phoneinProcess = 17,
            phoneLiveAnswer = 18,
            phoneAnsweringMachine = 19,
            phoneConfirm = 20,
            phoneOptOut = 21,
            phoneAddOption = 22,
            soundFileNotReady = 23,
            phoneInvalidCallerId = 24,
            phoneInvalidCampaignId = 25,
            phoneNoAnswer = 26,
            phoneBusy = 27,
            phoneError = 28,
            cancelByConsole = 29,
            serverSettingDoNotAllow = 30,
            patientDoNotAcceptThisMedia = 31,
            messageTooLong = 32,
            messageTooLongIntercept = 33,
            canceledByAM = 34,
            OtherProblemOnBackupEmail = 35,
            textInProcess = 36,
            /// <summary>
            /// Text delivery states, kept separate from the phone codes above.
            /// </summary>
            textFailed = 37,
            /// <summary>
            /// Postcard states run in order: posted, printed, mailed, then the wrong address
            /// failure.
            /// </summary>
            postCardPosted = 38,
            postCardPrinted = 39,
            postCardMailed = 40,
            postCardWrongAddress = 41,
            /// <summary>
            /// Email tracking codes 42 to 46 report what happened after sending.
            /// </summary>
            EmailBounce = 42,
            EmailReceived = 43,
            EmailOpen = 44,
            EmailRejected = 45,
            EmailFailed = 46,
            phoneErrorTtsTimeOut = 47,
            phoneSoundFileReadyToUpload = 48,
            phoneSoundFileReadyToUploadAndCall = 49,
            phoneCampaignReadyToBeStarted = 50,
            phoneResultNotReturned = 51,
            /// <summary>
            /// Set far from the real codes so an unmapped result cannot collide with a future
            /// value.
            /// </summary>
            Unknown = 10000
        }

        /// <summary>
        /// Patient's Event that cause a communication
        /// </summary>
        public enum PatientEvent
        {
            /// <summary>
            /// event not define
            /// </summary>
            NA = 0,

            /// <summary>
            /// Confirmation of the Patient Appointment via a reply to the reminder
            /// </summary>
            patientAppointmentConfirmed = 1,

            /// <summary>
            /// Patient left a message by replying to the reminder
            /// </summary>
            patientAppointmentMessage = 2,

            /// <summary>
            /// Request to the practice's part by replying to the reminder to reschedule an appointment
            /// </summary>
            patientAppointmentRescheduleRequest = 3,

            /// <summary>
            /// Cancellation of the Patient Appointment via a reply to the reminder
            /// </summary>
            patientAppointmenCancel = 4,

            /// <summary>
            /// if the reminder has an other event associated with it, it will 
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmenOtherEvent1 = 5,

            /// <summary>
            /// if the reminder has an other event associated with it, it will
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent2 = 6,

            /// <summary>
            /// if the reminder has an other event associated with it, it will
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent3 = 7,

            /// <summary>
            /// if the reminder has an other event associated with it, it will be 
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent4 = 8,

            /// <summary>
            /// if the reminder has an other event associated with it, it will be 
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent5 = 9,

            /// <summary>
            /// if the reminder has an other event associated with it, it will be 
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent6 = 10,

            /// <summary>
            /// if the reminder has an other event associated with it, it will be 
            /// be used when the patient reply Other Action X
            /// </summary>
            patientAppointmentOtherEvent7 = 11,
            
            /// <summary>
            /// message sent by the patient to the practice with following event type : message
            /// </summary>
            patientMessage = 12,

            /// <summary>
            /// Patient answered communication with following event type : opt out
            /// </summary>
            patientOptOut = 13,

            /// <summary>
            /// Patient answered communication with following event type : opt in
            /// </summary>
            patientOptIn = 14,

            /// <summary>
            /// Patient fill a survey ie : posted by Patient
            /// </summary>
            patientFillSurvey = 15,

            /// <summary>
            /// Patient change the way that she wants to be contacted (Office Way)
            /// </summary>
            patientChangePreference = 16,

            /// <summary>
            /// When a referral is captured
            /// </summary>
            patientReferrs = 17,
            
            /// <summary>
            /// Patient request an appointment Online Scheduling
            /// </summary>
            patientRequestAppointment = 18,

            /// <summary>
            /// Patient replied to an OTC campaign
            /// </summary>
            patientReplyToOTC = 19,

            /// <summary>
            /// Patient replied to an Reactivation campaign
            /// </summary>
            patientReplyToReactivation = 20,

            /// <summary>
            /// Patient share his review on facebook
            /// </summary>
            patientShareReviewOnFacebook = 21,

            /// <summary>
            /// Patient change her information
            /// </summary>
            patientChangeInformation = 22,

            /// <summary>
            /// Patient Opened an email
            /// </summary>
            emailOpened = 23,

            /// <summary>
            /// Patient sent a secure email
            /// </summary>
            PatientSecureEmail = 24,

            /// <summary>
            /// Patient requested a boarding
            /// </summary>
            PetBoardingRequest = 25,

            /// <summary>
            /// Patient requested a prescription refill request
            /// </summary>
            PetRefillPrecription = 26,

            /// <summary>
            /// Patient share his review on google plus
            /// </summary>
            GooglePlusReviewShare = 27,

            /// <summary>
            /// Patient shared a certificate request
            /// </summary>
            HealthCertificateRequest = 28,

            /// <summary>
            /// Patient share a vaccine certificate request
            /// </summary>
            VaccineCertificateRequest = 29,

            /// <summary>
            /// Patient share a rabies certificate request
            /// </summary>
            RabiesCertificateRequest = 30,

            /// <summary>
            /// Patient share a spay neuter certificate request
            /// </summary>
            SpayNeuterCertificateRequest = 31,

            /// <summary>
            /// Patient accepted a video conference invitation
            /// </summary>
            VideoConferenceAccepted = 32,

            /// <summary>
            /// Appointment attachment has been uploaded by the patient
            /// </summary>
            AppointmentAttachmentUploaded = 33,

            /// <summary>
            /// Pet attachment has been uploaded by the patient
            /// </summary>
            PetAttachmentUploaded = 34,

            //Old Value from Prod to keep during the implementation
            OLSUserAgentRequest = 1000,
            /// <summary>
            /// Kept in the 1000 range together with OLSUserAgentRequest, away from the 0 to 34
            /// event codes.
            /// </summary>
            PetChange = 1001,
            PetRemove = 1002,
        }

        /// <summary>
        /// Pet status codes; Active is 0, so a missing value deserialises as Active.
        /// </summary>
        public enum PetStatus
        {
            Active = 0,
            Deceased = 1,
            Inactive = 2,
            SuspendReminder = 3,
            Moved = 4,
        }

        /// <summary>
        /// Office event codes grouped by numeric range: 0 to 59 client communications, 100 to 300
        /// internal reports, 400s accounting, 450s campaign processing, 500s templates and
        /// certificates, 10000s admin alerts, 20000s account contacts. New values belong in the
        /// matching range.
        /// </summary>
        public enum OfficeEvent
        {
            /// <summary>
            /// event not define
            /// </summary>
            NA = 0,

            /// <summary>
            /// Welcome letter that need to be sent to new patients
            /// </summary>
            Welcome = 1,

            /// <summary>
            /// Email that sent to the patient regarding of their appointment information
            /// </summary>
            Reminder = 2,

            /// <summary>
            /// Birthday wishes campaign
            /// </summary>
            Birthday = 3,

            /// <summary>
            /// WHEN WE RECEIVED REFERRAL FROM OUR CLIENTS THEY ARE StRONGLY ENCOURAGED TO CONSIDER USING THIS TEMPLATE SO THEY WILL SHOW THE APPRECIATION
            /// </summary>
            ThankYouReferral = 4,

            /// <summary>
            /// SEND A REMINDER TO OLD CLIENT TO BRING BACK THEIR PETS TO THEIR PRACTICE
            /// </summary>
            Reactivation = 5,

            /// <summary>
            /// INDICATE YOUR PETS ABOUT RECOMMEND THEN END VET BY ANY WAY. FOR INSTANCE IF YOU ARE AN EXOTIC VET YOU CAN RECOMMEND THEM FOR LIMITED TIME ONLY THEIR PETS MICROCHIP. LAST YOU COULD SEND THEM A VACCINES REAROUSAL
            /// </summary>
            Specials = 6,

            /// <summary>
            /// Office message 
            /// </summary>
            Custom = 7,

            /// <summary>
            /// Balance reminder for a patient
            /// </summary>
            BalanceReminder = 8,

            /// <summary>
            /// An Appointment requested `Used in OLS To Notify Owners A new Appointment has been Requested, New Appointment Request is Added on their scheduler As Requested Status
            /// </summary>
            AppointmentRequestReceived = 9,

            /// <summary>
            /// Appointment request confirmation
            /// </summary>
            AppointmentRequestConfirmed = 10,

            /// <summary>
            /// Appointment request not confirmed
            /// </summary>
            AppointmentRequestNotConfirmed = 11,
           
            /// <summary>
            /// Webmaster Installation Link
            /// </summary>
            WebMasterOnLineSchedulingLinkInstallation = 12,

            /// <summary>
            /// Webmaster Upload logo
            /// </summary>
            WebMasterLogoUpload = 13,

            /// <summary>
            /// A Simple Urvey developed in Pridenix
            /// </summary>
            SurveyInvitation = 14,

            /// <summary>
            /// Second reminder of an appointment
            /// </summary>
            Reminder2 = 15,

            /// <summary>
            /// Third reminder of an appointment
            /// </summary>
            Reminder3 = 16,

            /// <summary>
            /// Office message 
            /// </summary>
            OfficeMessage = 17,

            /// <summary>
            /// Test reminder
            /// </summary>
            TestReminder = 18,

            /// <summary>
            /// Test Request received
            /// </summary>
            TestRequestReceived = 19,

            /// <summary>
            /// Sent by webservice to the office for a listing word sent by this office
            /// The message is in a way of an HTML table
            /// </summary>
            OldRemindersSummary = 20,

            /// <summary>
            /// Launch a convignence based on an audience and a template, can be used with sms, email, postcard
            /// </summary>
            OneTimeCampaign = 21,

            /// <summary>
            /// Can be use when an emergency has to be sent to all the patients, for instance an emergency closing due to weather conditions
            /// </summary>
            EmergencyClosing = 22,

            /// <summary>
            /// reminder pasted early but event will happen later, ie due to a change of timezone
            /// </summary>
            PrideNixEventInToFrom = 23,

            /// <summary>
            /// Test Reactivation
            /// </summary>
            TestReactivation = 24,

            /// <summary>
            /// Late reminders sent always on day before the event day
            /// </summary>
            LateReminder = 25,
            
            /// <summary>
            /// Test Test OneTimeCampaign
            /// </summary>
            TestOneTimeCampaign = 26,
            
            /// <summary>
            /// New Appointment Confirmation will be used when an appointment is created from an 
            /// online scheduler, from the desktop software or from the GCD
            /// </summary>
            NewAppointmentConfirmation =27,
            /// <summary>
            /// These numbers are fixed like the rest; adding one in between would move the meaning
            /// of stored codes.
            /// </summary>
            GroupEmailModel=28,
            OnlineRegistrationInvitation=29,
            PatientRefersToPatient=30,

            /// <summary>
            /// Referral OLS Invitation 
            /// </summary>
            ReferralOlsInvitation = 31,
            
            /// <summary>
            /// Expanded call notifications within planetpridenix
            /// </summary>
            CallOutNotification = 32,
            
            /// <summary>
            /// FacebookReviewSharingInvite
            /// </summary>
            FacebookReviewSharingInvite = 33,

            /// <summary>
            /// Sent to a user of the Software that has received a secure email from a pet owner
            /// </summary>
            PracticeSecureEmail = 34,

            /// <summary>
            /// Sent to a Software user that request a password reset
            /// </summary>
            AppliUserPasswordReset = 35,

            /// <summary>
            /// OfficeMessage that will be sent by WebService
            /// </summary>
            OfficeMessageWebService = 36,

            /// <summary>
            /// This event will be used by webservice to send pet_owner temporary password
            /// </summary>
            PatientTemporaryPassword = 37,
            /// <summary>
            /// 38, 39 and 41 fall between documented entries and must keep their numbers.
            /// </summary>
            MissedAppointment = 38,
            PracticeSecureEmailSignupInvite = 39,

            /// <summary>
            /// sent to a patien that has requested a password reset
            /// </summary>
            PatientPasswordReset = 40,
            PetRecall = 41,

            /// <summary>
            /// way to notify appli whn the backdaemon has problems doing an appointment synchronization
            /// </summary>
            AppointmentRequestFailed = 42,
            /// <summary>
            /// Numbered 43, between AppointmentRequestFailed and AutoFollowUp.
            /// </summary>
            GooglePlusReviewInvitation = 43,

            /// <summary>
            /// Email sent more than 1 month from the last patient's communication to nudge him to communicate again
            /// </summary>
            AutoFollowUp = 44,

            /// <summary>
            /// email to let the office know that user choice for his preference was different from the default too
            /// many times and would be overrode
            /// </summary>
            Sympathy = 45,

            /// <summary>
            /// RefillRequestReceived by the office from the client
            /// </summary>
            RefillRequestReceived = 46,

            /// <summary>
            /// OfficeMessage that will be sent by WebService but there are too many messages for the pet
            /// OfficeMessageWebService will be changes by an exception
            /// </summary>
            OfficeMessageWebServiceOverFlow = 47,

            /// <summary>
            /// sent from the OLS to the owners that has requested a certificate
            /// </summary>
            CertificateRequestReceived = 48,
            /// <summary>
            /// 49 here is the office side value; PatientEvent.PetBoardingRequest is 25, so the two
            /// enums cannot be cast to each other by number.
            /// </summary>
            PetBoardingRequest = 49,
            /// <summary>
            /// same as NewAppointmentConfirmation but with additional information about the plan due date, 
            /// and the redirection url to the plan
            /// </summary>
            NewAppointmentConfirmationByPlan = 50,
            /// <summary>
            /// Used for any type of recall
            /// </summary>
            Recall = 51,
            /// <summary>
            /// Given to the client during the appointment
            /// </summary>
            PrivacyNote = 52,
            /// <summary>
            /// Event used by TeleHealth to notify a client of a new Appintment
            /// </summary>
            VideoConferenceInvite = 53,
            /// <summary>
            /// Event used by TeleHealth to notify a client of a TeleHealth Session 
            /// that will start soon (her rejoin date) and the client has not joined yet
            /// </summary>
            VideoConferenceReminder1 = 54,

            /// <summary>
            /// Event used by TeleHealth to notify a client of a TeleHealth Session 
            /// that will start soon (her rejoin date) and the client has not joined yet
            /// </summary>
            VideoConferenceReminder2 = 55,
            /// <summary>
            /// Letter that would be sent to client when the appointment has joined 15 minutes late
            /// </summary>
            VideoConferenceLateReminder = 56,
            /// <summary>
            /// Event used by TeleHealth to notify a patient that the time of a videoconference has changed
            /// </summary>
            VideoConferenceReSchedule = 57,
            /// <summary>
            /// Event used by TeleHealth to notify a patient that the videoconference has been canceled
            /// </summary>
            VideoConferenceCancel = 58,
            /// <summary>
            /// Event used by TeleHealth to notify a patient that the clinic has closed 
            /// before the videoconference begin
            /// </summary>
            VideoConferenceClosed = 59,

            /// <summary>
            /// Notify the AdminPage that the account has changes certain setting - general, security, appliusers
            /// </summary>
            AccountSettingChanges = 100,

            /// <summary>
            /// email that once a week will report office the reminders confirmation report
            /// </summary>
            ReminderConfirmationReport = 200,

            /// <summary>
            /// internal event to alert the OTC owner that the volume of reminders was too different from the 
            /// 4 last weekss
            /// </summary>
            ReminderVolumeAlert = 201,

            /// <summary>
            /// event used to notify ap-admin that the synchronization with the offices pms has been blocked for too long
            /// </summary>
            SynchronizationDelay = 300,
            /// <summary>
            /// PrideNix's Invoice has been sent from PrideNix
            /// </summary>
            AccoutingInvoiceSent = 400,

            /// <summary>
            /// PrideNix's Invoice has been marked as Receved from Pridenix
            /// </summary>
            AccoutingPaymentReceived = 401,

            /// <summary>
            /// PrideNix's Invoice notification of payment charged 
            /// </summary>
            AccoutingCreditCardChange = 402,

            /// <summary>
            /// PrideNix's Invoice notification of payment Reminder 1
            /// </summary>
            AccoutingReminder1 = 403,

            /// <summary>
            /// PrideNix's Invoice notification of payment Reminder 2
            /// </summary>
            AccoutingReminder2 = 404,

            /// <summary>
            /// PrideNix's Invoice notification of payment Reminder 3
            /// </summary>
            AccoutingReminder3 = 405,

            /// <summary>
            /// Final confirmation letter that we have received the order and it is being process
            /// </summary>
            AccoutingOrderPlaced = 406,

            /// <summary>
            /// Campaign processing codes in the 450 range.
            /// </summary>
            OTCLaunch = 450,

            OTCActivationRequested = 451,

            OTCAutoProcessStarted = 452,

            /// <summary>
            /// email template coming from practice account settings
            /// </summary>
            PracticeEmailTemplate = 500,

            /// <summary>
            /// Web, mobile and iFrame template codes share the 500 range with the certificate
            /// templates.
            /// </summary>
            OLSWebTemplate = 501,

            OLSMobileTemplate = 502,

            /// <summary>
            /// Certificate codes 503 to 506 here differ from the PatientEvent certificate requests
            /// 28 to 31.
            /// </summary>
            PetHealthCertificate = 503,

            PetVaccineCertificate = 504,

            PetRabiesCertificate = 505,

            PetSpayNeuterCertificate = 506,

            OLSWebTemplateiFrame = 507,

            PracticeEmailTemplateV2 = 508,

            /// <summary>
            /// Admin alert codes start at 10000; OfficeEvent.AdminServerDownMajor equals
            /// Status.Unknown only numerically, with no relation between them.
            /// </summary>
            AdminServerDownMajor = 10000,

            AdminServerDownIntermediary = 10001,

            AdminServerDownMinor = 10002,

            AdminBkDaemonDown = 10003,

            AdminBkDaemonException = 10004,

            AdminWebServiceException = 10005,

            AdminSMSMajorError = 10006,

            AdminPhoneMajorError = 10007,

            AdminUploadError = 10008,

            AdminSQLDataBaseTooBig = 10009,

            AdminPatientAppliException = 10010,

            AdminCommunicationErrorOne = 10011,

            AdminCommunicationErrorMany = 10012,
            
            AdminApplicationException = 10013,

            AdminApplicationMessageSenderException = 10014,

            AdminServerVitalCheckFailed = 10015,

            AdminMessageSenderNotFinished = 10016,

            AdminMessageSenderNotStartedProperly = 10017,

            AdminMessageSenderNotLogFound = 10018,

            AdminBkDaemonSyncAuthorizedDuringMessageSenderExecution = 10019,

            /// <summary>
            /// The underscores in this name are part of it, so it serialises as written if the enum
            /// is ever written by name.
            /// </summary>
            Admin_TriStar_Down = 10020,

            AdminPatientAppliExceptionBANNED = 10021,

            AdminBkDaemonDownFromLinkWeb = 10022,

            /// <summary>
            /// Notify Am account executive from news letters subscription
            /// Surveys, NewsFlash, Free Tips
            /// </summary>
            AccountContactForNewsLetters = 20000,

            /// <summary>
            /// Notify Am account executive for mobile access activation
            /// </summary>
            AccountContactToOpenMobileAccess = 20001,
        }
    }
}
