/*
 * Converts a coordinate to a "latitude,longitude" string for display, and parses such a string
 * back into a new coordinate object; input that is not a coordinate, including null, displays as
 * "0,0".
 */
using System;
using System.Windows.Data;
using System.Windows;
using MiteRia.Model;
using MiteRia.Data;
using MiteRia.Data.Interface;

namespace Cyvatia.Converters
{
    public class CyvatiaCoordinateToLatLon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ICyvatiaCoordinate)
            {
                return ((ICyvatiaCoordinate)value).Latitude + "," + ((ICyvatiaCoordinate)value).Longitude;
            }
            else
            {
                return "0,0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ICyvatiaCoordinate coords = new CyvatiaCoordinate();

            // Input that is not a string, or that does not split into exactly two parts, returns
            // the fresh coordinate with its default values. For example, "1,2,3" splits into three
            // parts, so nothing is set.
            if (value is string)
            {
                string[] latLon = ((string)value).Split(',');

                if (latLon.Length == 2)
                {
                    float lat;
                    float lon;

                    // Each half is parsed on its own, so "47.5,abc" sets Latitude to 47.5 and
                    // leaves Longitude at its default.
                    if (float.TryParse(latLon[0], out lat))
                    {
                        coords.Latitude = lat;
                    }

                    if (float.TryParse(latLon[1], out lon))
                    {
                        coords.Longitude = lon;
                    }
                }
            }

            return coords;
        }
    }
}
