/*
 * Turns a notification type name into a short display label. Known types map to fixed labels, and
 * several share one label; a few map to an empty string, and any other name is split from camel
 * case into words.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace PrideNix.DesktopApp.Core.Views.Converters
{
    public class NotificationTypeToStringConverter: IValueConverter
    {
        /// <summary>
        /// For example, "RxRefill" becomes " Rx Refill", which is trimmed to "Rx Refill", and
        /// "botCall" becomes "Bot Call" after the first letter is upper-cased. Null or empty input
        /// is returned unchanged.
        /// </summary>
        string CamelToSentence(string camel)
        {
            if(string.IsNullOrEmpty(camel))
            {
                return camel;
            }

            // A space is inserted before every capital letter, including one at the start, so Trim
            // removes the leading space.
            var text = System.Text.RegularExpressions.Regex.Replace(camel, "([A-Z])", " $1", System.Text.RegularExpressions.RegexOptions.Compiled).Trim();

            if (text.Length >= 1)
            {
                text = text.First().ToString().ToUpper() + text.Substring(1);
            }


            return text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null yields an empty label rather than null.
            if (value == null)
                return string.Empty;

            string sourceText = value.ToString();
            switch(sourceText)
            {
                case "AppointmentConfirmation":
                    return "Confirmation";
                case "ChatMessage":
                case "TextMessage":
                case "MultiMediaMessage":
                    return "Message";
                case "NewOlsAppointment":
                    return "New Appointment";
                // These types get no label at all.
                case "PersonManualChange":
                case "ChangeStatus":
                case "Typing":
                    return string.Empty;
                case "PreferencesChangeNotification":
                    return "Preferences";
                case "CallNotification":
                    return "Call Notification";
                case "MeldaniaEligibleAppointmentNotification":
                    return "Meldania";
                default:
                    // Any type not listed above falls back to the generic camel-case split.
                    return CamelToSentence(sourceText);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
