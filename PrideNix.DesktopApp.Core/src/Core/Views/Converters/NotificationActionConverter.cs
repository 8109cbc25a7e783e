/*
 * Turns a notification history entry into a wrapping TextBlock that states what happened to the
 * notification and, when known, on which host. The text is built as markup wrapped in a root
 * element and rendered by FormattedTextBehaviour.Process; any value that is not a history entry
 * yields an empty block.
 */
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using System;
using System.Globalization;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrideNix.DesktopApp.Core.Views.Converters
{
    public class NotificationActionConverter: IValueConverter
    {
        


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null yields an empty block rather than null, so the bound content slot is always
            // filled.
            if (value == null)
                return new TextBlock(FormattedTextBehaviour.Process("<root></root>"))
                { TextWrapping = TextWrapping.Wrap };


            // This is an exact type check, so a subclass of NotificationHistoryEntry falls through
            // to the empty result.
            if (value.GetType() == typeof(NotificationHistoryEntry))
            {
                var entry = value as NotificationHistoryEntry;
                string actionDescription = null;
                string destinationDevice = null;

                if (!string.IsNullOrWhiteSpace(entry.LastRelevantHost))
                {
                    // The host name is escaped because it is concatenated into markup; blank or
                    // whitespace host names are treated as unknown.
                    destinationDevice = SecurityElement.Escape(entry.LastRelevantHost);
                }

                switch (entry.State)
                {
                    case NotificationState.ActedUppon:
                        actionDescription = "<b>Acted Upon</b>";
                        break;
                    case NotificationState.Shown:
                        actionDescription = "<b>Shown</b>";
                        break;
                    case NotificationState.Ignored:
                        actionDescription = "<b>Ignored</b>";
                        break;
                }


                // Any state not handled by the switch leaves the description null and is shown as
                // "Not shown", whether or not a host is known.
                if (actionDescription == null )
                {
                    return new TextBlock(FormattedTextBehaviour.Process("<root><b>Not shown</b></root>"))
                    { TextWrapping = TextWrapping.Wrap };
                }
                else if (destinationDevice == null)
                    return new TextBlock(FormattedTextBehaviour.Process("<root>" + actionDescription + "</root>"))
                    { TextWrapping = TextWrapping.Wrap };

                // For example, a Shown entry with host PC-1 renders "<root><b>Shown</b> on
                // <i>PC-1</i></root>".
                return new TextBlock(FormattedTextBehaviour.Process("<root>" + actionDescription + " on <i>" + destinationDevice + "</i></root>"))
                { TextWrapping = TextWrapping.Wrap };
            }

            return new TextBlock(FormattedTextBehaviour.Process("<root></root>"))
            { TextWrapping = TextWrapping.Wrap };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way in practice; the value is passed back unchanged.
            return value;
        }
    }
}
