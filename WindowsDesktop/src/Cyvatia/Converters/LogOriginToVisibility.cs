/*
 * Shows a log entry only when the filter flag for its origin is on, so the list can be filtered by
 * source.
 */
using Util.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class LogOriginToVisibility : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility ret = Visibility.Collapsed;
            // values[0] is the origin, and values[1], [2] and [3] are the GPS, XMPP and WAPI
            // flags. Fewer than four values, or a value of the wrong type, collapses the entry.
            if(values.Length > 3 && values[0] is LogMessageOrigin && values[1] is bool && values[2] is bool && values[3] is bool)
            {
                // Example: an XMPP entry with values[2] true is Visible. Any origin not listed
                // here stays Collapsed whatever the flags.
                switch ((LogMessageOrigin)values[0])
                {
                    case LogMessageOrigin.Gps:
                        ret = ((bool)values[1]) ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    
                    case LogMessageOrigin.XMPP:
                        ret = ((bool)values[2]) ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case LogMessageOrigin.WAPI:
                        ret = ((bool)values[3]) ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
