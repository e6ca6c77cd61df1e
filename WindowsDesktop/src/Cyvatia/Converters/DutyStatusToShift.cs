/*
 * Translates between stored duty status codes and the labels shown to the user, with auto as the
 * fallback in both directions.
 */
using MiteRia.Data.Interface;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    /// <summary>
    /// The DutyStatus of the shift has different naming than what the user sees
    /// </summary>
    public class DutyStatusToShift : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is exact and case-sensitive. "On", any unknown code and non-string input
            // all show as "Auto".
            string ret = "Auto";
            if(value is string)
            {
                switch ((string)value)
                {
                    case "on":
                        ret = "On Duty";
                        break;
                    case "off":
                        ret = "Off Duty";
                        break;
                    case "auto":
                        ret = "Auto";
                        break;
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the reverse of the mapping above. An unrecognized label or a non-string
            // value is saved as "auto", so an unknown code ends as "auto" after a round trip.
            string ret = "auto";
            if (value is string)
            {
                switch ((string)value)
                {
                    case "On Duty":
                        ret = "on";
                        break;
                    case "Off Duty":
                        ret = "off";
                        break;
                    case "Auto":
                        ret = "auto";
                        break;
                }
            }
            return ret;
        }
    }
}
