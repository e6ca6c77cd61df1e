/*
 * Masks a dash-separated device code for display, keeping the first segment and hiding the second.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class HideDeviceCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "123456-****";
            if(value is string)
            {
                // Example: "ABC-12345" gives "ABC-*****". "a-b-c" gives "a-*" because segments
                // after the second dash are dropped. A value without a dash gets the fixed
                // placeholder.
                string[] split = ((string)value).Split('-');
                if(split.Length > 1)
                {
                    ret = split[0] + "-";
                    for (int i = 0; i < split[1].Length; i++)
                    {
                        ret += "*";
                    }
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores the input and returns a fixed string.
            return "123456-ABCD";
        }
    }
}
