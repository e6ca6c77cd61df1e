/*
 * Builds a location marker image from a color name, resolving the asset path through the color
 * model taken from the IoC container.
 */
using MiteRia.Model.Interface;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Util.Ioc;

namespace Cyvatia.Converters
{
    public class ColorToLocationMarkerSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The red location marker is used whenever the value is not a string.
            string path = "pack://application:,,,/MiteRiaNet4;component/Images/Markers/Markers/Location/location-red.png";
            IColorModel model = Ioc.Container.GetInstance<IColorModel>();
            if (value is string)
            {
                // The color is lowercased before lookup, so "Blue" and "blue" resolve to the same
                // asset path.
                value = ((string)value).ToLower();
                path = model.GetAssetPath((string)value, "location", "pack://application:,,,/MiteRiaNet4;component/Images/Markers/Markers/");
            }

            return new BitmapImage(new Uri(path));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a one-way converter: binding back throws.
            throw new NotSupportedException();
        }
    }
}
