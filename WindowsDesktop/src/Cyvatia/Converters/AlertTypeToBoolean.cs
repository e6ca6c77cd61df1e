/*
 * Maps an AlertType to a bool for a two-way WPF binding: Audio becomes true and any other value,
 * including a non-AlertType, false; ConvertBack turns true into Audio and anything else into Text.
 */
using System;
using System.Windows.Data;
using MiteRia.Data.Interface;

namespace Cyvatia.Converters
{
	public class AlertTypeToBoolean : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool returnValue = false;
			if (value is AlertType)
			{
				if (((AlertType)value).Equals(AlertType.Audio))
				{
					returnValue = true;
				}
			}

			return returnValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			AlertType alertType = AlertType.Text;
			if (value is bool)
			{
				if ((bool)value)
				{
					alertType = AlertType.Audio;
				}
			}

			return alertType;
		}
	}
}
