/*
 * Turns a PublishStatus binding value into a SolidColorBrush for status text. Flagged gives dark
 * red and accepted gives dark green. OnHold, submitted, any other status, null or a non-status
 * value keep the near-black RGB(20,20,20) default. ConvertBack throws, so this converter only
 * works in one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PrideNix.DesktopApp.Plugins.Reviews.Models;

namespace PrideNix.DesktopApp.Plugins.Reviews.Views.Converters
{
	public class PublishStatusToStatusTextColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color color = Color.FromRgb(20, 20, 20);

			if (value is PublishStatus status)
			{
				switch (status)
				{
					case PublishStatus.flagged:
						color = Colors.DarkRed;
						break;

					case PublishStatus.accepted:
						color = Colors.DarkGreen;
						break;

					case PublishStatus.onHold:
						color = Color.FromRgb(20, 20, 20);
						break;

					case PublishStatus.submitted:
						color = Color.FromRgb(20, 20, 20);
						break;
				}
			}

			// A new brush is created on every call.
			return new SolidColorBrush(color);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
