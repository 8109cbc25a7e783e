/*
 * Produces a short preview line for each notification history entry by switching on the
 * notification's Type string. Depending on the type, fields come either from the raw data
 * dictionary through ExpandoObjectUtils or from a typed view returned by GetDataAs. Types without
 * a case get a generic "unknown" line, and entries that lack content or data keep a default text.
 */
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrideNix.DesktopApp.Core.Views.Converters
{
    /// <summary>
    /// Builds a small markup preview for a notification history entry; the string is wrapped in a
    /// root element and handed to FormattedTextBehaviour.Process, so every value from notification
    /// data is escaped before it is concatenated.
    /// </summary>
    public class NotificationToPreviewConverter : IValueConverter
    {
        const string SentAttachmentMessage = "Sent an attachment";


        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with XML entities, and it
        /// returns null for null input, which concatenates as an empty string.
        /// </summary>
        private string Encode(string text)
        {
            return SecurityElement.Escape(text);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the action converter, null yields no TextBlock at all.
            if (value == null)
                return null;

            // This default survives when the value is not a history entry or when its content or
            // data is null.
            string formatted = "No Preview Available";
            if (value.GetType() == typeof(NotificationHistoryEntry))
            {
                var notification = (value as NotificationHistoryEntry).Content;
                string displayName = string.Empty;
                string textContent = string.Empty;

                if (notification != null && notification.Data != null)
                {
                    IDictionary<string, object> data = notification.Data;
                    switch (notification.Type)
                    {
                        
                        case "PreferencesChangeNotification":
                            // With FirstName present the name reads "Last, First"; otherwise a
                            // single Name value is used, with an empty fallback.
                            if (ExpandoObjectUtils.HasProperty(data, "FirstName"))
                            {
                                displayName = string.Concat(Encode(ExpandoObjectUtils.TryGetValue<string>(data, "LastName")), ", ", Encode(ExpandoObjectUtils.TryGetValue<string>(data, "FirstName")));
                            } else
                            {
                                displayName = Encode(ExpandoObjectUtils.TryGetValue<string>(data, "Name")) ?? "";
                            }
                            formatted = "<b>" + displayName + "</b><br/>changed his preferences";
                            break;
                        case "AppointmentConfirmation":
                            var appointmentConfirmation = notification.GetDataAs<IAppointmentConfirmation>();
                            // Dates are not escaped; they are formatted with the current culture's
                            // short date and time patterns.
                            formatted = "<b>" + Encode(appointmentConfirmation.LastName) + ", " + Encode(appointmentConfirmation.FirstName) + "</b><br/>confirmed the appointment for <br/>" + appointmentConfirmation.Date.ToShortDateString() + " " + appointmentConfirmation.Date.ToShortTimeString();
                            break;
                        case "ChatMessage":
                            var chatMessage = notification.GetDataAs<ITextMessage>();
                            // A message containing "[attach]" anywhere is shown as the attachment
                            // text; a null message fails the lifted comparison and falls through
                            // to Encode(null), which leaves the body empty.
                            formatted = "Message from <b>" + Encode(chatMessage.LastName) + ", " + Encode(chatMessage.FirstName) + "</b><br/>" + ((chatMessage.Message?.IndexOf("[attach]") >= 0) ? SentAttachmentMessage : Encode(chatMessage.Message));
                            break;
                        case "MultiMediaMessage":
                            var multimediaMessage = notification.GetDataAs<ITextMessage>();
                            // Multimedia messages always show the attachment text, whatever their
                            // body holds.
                            formatted = "Message from <b>" + Encode(multimediaMessage.LastName) + ", " + Encode(multimediaMessage.FirstName) + "</b><br/>" + SentAttachmentMessage;
                            break;
                        case "TextMessage":
                            var textMessage = notification.GetDataAs<ITextMessage>();
                            formatted = "Message from <b>" + Encode(textMessage.LastName) + ", " + Encode(textMessage.FirstName) + "</b><br/>" + Encode(textMessage.Message);
                            break;
                        case "NewOlsAppointment":
                            var newOlsAppointment = notification.GetDataAs<INewOlsAppointment>();
                            formatted = "<b>" + Encode(newOlsAppointment.LastName) + ", " + Encode(newOlsAppointment.FirstName) + "</b><br/>Submited a Appointment for <br/>" + newOlsAppointment.Date.ToShortDateString() + " " + newOlsAppointment.Date.ToShortTimeString();
                            break;
                        case "CallNotification":
                            var phoneEvent = notification.GetDataAs<IPhoneEvent>();
                            // Intent may be of any type, so it is turned into text before
                            // escaping.
                            formatted = "Call from <b>" + Encode(phoneEvent.CallId) + "</b><br/>Detected intent: <br/>" + Encode(System.Convert.ToString(phoneEvent.Intent));
                            break;
                        case "MeldaniaEligibleAppointmentNotification":
                            formatted = Encode(ExpandoObjectUtils.TryGetValue<string>(data, "PetName")) +  " (" + Encode(ExpandoObjectUtils.TryGetValue<string>(data, "FirstName")) + " " + Encode(ExpandoObjectUtils.TryGetValue<string>(data, "LastName")) + ") is eligible for a Meldania Exam Day Offer";
                            break;
                        case "BotCallForwarded":
                            displayName = string.Empty;
                            // The key must exist and be non-empty; otherwise the fallback label is
                            // used, and the first name is not checked on its own.
                            if ((ExpandoObjectUtils.HasProperty(data, "PersonLastName")) && (!string.IsNullOrEmpty(ExpandoObjectUtils.TryGetValue<string>(data, "PersonLastName"))))
                            {
                                displayName = Encode(ExpandoObjectUtils.TryGetValue<string>(data, "PersonLastName")) + ", " + Encode(ExpandoObjectUtils.TryGetValue<string>(data, "PersonFirstName"));
                            }
                            else
                            {
                                displayName = "unidentified person/client";
                            }
                            // A missing CallReason leaves the text after "Reason:" empty.
                            textContent = ExpandoObjectUtils.HasProperty(data, "CallReason") ? Encode(ExpandoObjectUtils.TryGetValue<string>(data, "CallReason")) : string.Empty;
                            formatted = "<b>AVA</b> forward call from <b>" + displayName + "</b><br/>Reason: " + textContent;
                            break;
                        case "RxRefill":
                            // timeRequested is fixed at "--" here; for example, PetName "Rex"
                            // gives "New refill request from Rex pet: -- ", and a missing PetName
                            // leaves the name empty.
                            var timeRequested = "--";
                            if ((ExpandoObjectUtils.HasProperty(data, "PetName")) && (!string.IsNullOrEmpty(ExpandoObjectUtils.TryGetValue<string>(data, "PetName"))))
                            {
                                displayName = Encode(ExpandoObjectUtils.TryGetValue<string>(data, "PetName")) ?? "";
                            }
                            formatted = "New refill request from " + displayName + " pet: " + timeRequested + " ";
                            break;
                        default:
                            // The type string is escaped as well, since it also comes from
                            // notification data.
                            formatted = "unknown notification of type: " + Encode(notification.Type);
                            break;
                    }
                }
            }
            // Every branch yields a markup fragment that may hold several elements; the root
            // element encloses it in a single element before rendering.
            formatted = "<root>" + formatted + "</root>";

            return new TextBlock(FormattedTextBehaviour.Process(formatted))
            { TextWrapping = TextWrapping.Wrap };
        }

        

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
