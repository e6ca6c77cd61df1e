/*
 * Formats an int byte count as a readable size with a GB, MB, KB or Bytes unit, and parses such a
 * string back into an int count.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class BytesToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is int)
            {
                // The count is widened to double so the divisions keep fractions. The thresholds
                // use strict greater-than, so exactly 1024 stays in Bytes. For example, 1536
                // divides to 1.5 and, under en-US formatting, shows as "1.50 KB". ToString("N")
                // uses the current culture, not the culture argument.
                double val = (int)value;
                if (val > 1073741824)
                {
                    return (val / 1073741824).ToString("N") + " GB";
                }
                else
                if (val > 1048576)
                {
                    return (val / 1048576).ToString("N") + " MB";
                }
                if (val > 1024)
                {
                    return (val / 1024.0).ToString("N") + " KB";
                }
                return val.ToString("N") + " Bytes";
            }

            // Null and non-int values give an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int ret = 0;
            if (value != null && value is string)
            {
                string[] split = ((string)value).Split(' ');
                if (split.Length == 2)
                {
                    // Only whole numbers parse. "1.50 KB" fails TryParse, which sets ret to 0, so
                    // 0 is returned. "2 KB" gives 2048, and an unknown unit such as "Bytes" leaves
                    // the number unchanged.
                    if(int.TryParse(split[0], out ret))
                    {
                        if (split[1].Equals("GB"))
                        {
                            ret *= 1073741824;
                        }
                        else
                        if (split[1].Equals("MB"))
                        {
                            ret *= 1048576;
                        }
                        else
                        if (split[1].Equals("KB"))
                        {
                            ret *= 1024;
                        }
                    }
                }
                
            }
            return ret;
        }
    }
}
