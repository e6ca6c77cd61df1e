/*
 * Converts between a coordinate list and a space-separated text of "latitude,longitude" pairs for
 * editing in a textbox.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class CoordinatesToString : IValueConverter
    {        
        /// <summary>
        /// Convert a list of coordinates to a string
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            if(value is IEnumerable<ICyvatiaCoordinate>)
            {
                foreach(ICyvatiaCoordinate coord in (IEnumerable<ICyvatiaCoordinate>)value)
                {
                    // Each pair ends with a space. With a period decimal separator, points (1.5,
                    // 2) and (3, 4) give "1.5,2 3,4 ", trailing space included. A null latitude or
                    // longitude leaves its side of the comma empty.
                    ret += coord.Latitude?.ToString() + "," + coord.Longitude?.ToString() + " ";
                }   
            }
            
            return ret;
        }

        /// <summary>
        /// Convert a textbox string into a list of coordinates
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<ICyvatiaCoordinate> ret = new ObservableCollection<ICyvatiaCoordinate>();
            if(value is string)
            {
                // The trailing space yields an empty final token; it has one part and is skipped
                // by the length check below.
                string[] split_coords = ((string)value).Split(' ');
                foreach(string coords in split_coords)
                {
                    string[] coordinates = coords.Split(',');
                    if(coordinates.Length == 2)
                    {
                        float lat = -1;
                        float lon = -1;
                        // A token without exactly one comma, or with a part that fails float
                        // parsing, is dropped silently rather than failing the whole conversion.
                        // Non-string input returns an empty collection.
                        if (float.TryParse(coordinates[0], out lat) && float.TryParse(coordinates[1], out lon))
                        {
                            ret.Add(new CyvatiaCoordinate() { Latitude = lat, Longitude = lon });
                        }
                    }
                }
            }
            
            return ret;
        }
    }
}
