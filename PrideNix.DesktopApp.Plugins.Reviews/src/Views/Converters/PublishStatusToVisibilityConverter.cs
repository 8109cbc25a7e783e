/*
 * One-way binding converter that hides an element only when the bound publish status is none.
 * Every other status, and any value that is not a PublishStatus, leaves it Visible. Hidden keeps
 * the element's layout space, unlike Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PrideNix.DesktopApp.Plugins.Reviews.Models;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Converters
{
    public class PublishStatusToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Submitted is not listed in the switch, so it keeps this Visible default.
            Visibility visibility = Visibility.Visible;

            if (value is PublishStatus publishStatus)
            {
                switch (publishStatus)
                {
                    case PublishStatus.none:
                        visibility = Visibility.Hidden;
                        break;
                    case PublishStatus.flagged:
                    case PublishStatus.accepted:
                    case PublishStatus.onHold:
                        visibility = Visibility.Visible;
                        break;
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Throwing here means only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
