/*
 * Maps a location marker to the pack URI string of its colored icon, and maps a path back to its
 * file name without folder or extension.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Util.Ioc;

namespace Cyvatia.Converters
{
    public class LocationColorToPath : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IColorModel model = Ioc.Container.GetInstance<IColorModel>();
            // The red marker path is returned when the value is not a marker location. Unlike the
            // image converters, this one returns a string.
            string ret = "pack://application:,,,/MiteRiaNet4;component/Images/Markers/Markers/Location/location-red.png";
            if(value is IMarkerLocation)
            {
                // Icon_Color is lowercased before lookup, so the case of the color in the data
                // does not matter.
                ret = model.GetAssetPath(((IMarkerLocation)value).Icon_Color.ToLower(), "location", "pack://application:,,,/MiteRiaNet4;component/Images/Markers/Markers/");
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "location-red.png";
            if (value is string)
            {
                // Example: ".../Location/location-blue.png" yields "location-blue". Non-string
                // input returns "location-red.png" with its extension kept.
                string[] split = ((string)value).Split('/');
                if(split.Length > 0)
                {
                    split = split[split.Length - 1].Split('.');
                    if (split.Length > 0)
                    {
                        ret = split[0];
                    }
                }     
            }

            return ret;
        }
    }
}
