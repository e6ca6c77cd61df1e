/*
 * Maps a map style enum value to its display string and back through the
 * RouteOptimizationPreferenceConverter helpers. When the value is of some other type, including
 * null, it falls back to "Road" one way and the Road style the other way.
 */
using MiteRia.Model;
using System;
using System.Windows.Data;
using Util.Extensions;

namespace Cyvatia.Converters
{
    public class CyvatiaMapStyleToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = "Road";

            if (value is CyvatiaMapStyle)
            {
                str = RouteOptimizationPreferenceConverter.ToPlainString((CyvatiaMapStyle)value);
            }

            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CyvatiaMapStyle mapStyle = CyvatiaMapStyle.Road;

            if (value is string)
            {
                mapStyle = RouteOptimizationPreferenceConverter.StringToCyvatiaMapStyle((string)value);
            }

            return mapStyle;
        }
    }
}
