/*
 * Formats a timestamp, treated as UTC, in local time: the time of day for recent values and the
 * weekday and date for older ones.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class DateTimeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            if(value is DateTime)
            {
                // Age is measured against UtcNow. Values under 24 hours old show as 24-hour
                // "HH:mm:ss"; so do future values, whose span is negative.
                if(DateTime.UtcNow - (DateTime)value  < new TimeSpan(24,0,0))
                {
                    DateTime time = (DateTime)value;
                    time = time.ToLocalTime();
                    ret = time.ToString("HH:mm:ss");
                }
                else
                {
                    DateTime time = (DateTime)value;
                    time = time.ToLocalTime();
                    ret = time.ToString("ddd, MMM dd");
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores the input and returns the current UTC time.
            return DateTime.UtcNow;
        }
    }
}
