/*
 * One-way WPF binding converter from a review publish status to a Material icon kind. Flagged
 * shows a flag and submitted shows no icon. Accepted, on hold, none, and any value that is not a
 * PublishStatus (null included) all show the alert icon.
 */
using System;
using System.Windows.Data;
using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Plugins.Reviews.Models;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Converters
{
    public class PublishStatusToIconKindConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This default applies to none, to values not listed in the switch, and to input that
            // is not a PublishStatus.
            PackIconMaterialKind iconKind = PackIconMaterialKind.Alert;

            if (value is PublishStatus publishStatus)
            {
                switch (publishStatus)
                {
                    case PublishStatus.flagged:
                        iconKind = PackIconMaterialKind.Flag;
                        break;
                    case PublishStatus.submitted:
                        iconKind = PackIconMaterialKind.None;
                        break;
                    case PublishStatus.accepted:
                    case PublishStatus.onHold:
                        iconKind = PackIconMaterialKind.Alert;
                        break;
                }
            }
            return iconKind;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Throwing here means the converter only works in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
