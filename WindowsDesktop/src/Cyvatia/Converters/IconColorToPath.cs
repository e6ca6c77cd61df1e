/*
 * Picks the marker image for a device. Units use their own icon; other devices use the icon color
 * of the membership matching the bound agency id. The chosen name becomes an image through the
 * color model's device asset path.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Util.Ioc;

namespace Cyvatia.Converters 
{
    /// <summary>
    /// Convert a device to a filepath for the bitmap image source
    /// Some units specify the entire path, and some devices specify just the icon filename
    /// </summary>
    public class IconColorToPath : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Red is used when the bindings are not a device plus an int agency id, or when the
            // device has no memberships.
            string icon = "red";
            
            // values[1] is the agency id compared against each membership's Agency.
            if(values.Count() == 2 && values[0] is IDevice && values[1] is int)
            {
                IDevice device = (IDevice)values[0];
                if(device.IsUnit)
                {
                    icon = device.Unit.Icon;
                }
                else if(device.Memberships.Count > 0)
                {
                    //--Look for membership with the intended organization id, default to first membership
                    icon = device.Memberships[0].IconColor;
                    // The first membership is the fallback; the loop replaces it with the first
                    // membership whose agency matches.
                    foreach (IMembership m in device.Memberships)
                    {
                        if (m.Agency == (int)values[1])
                        {
                            icon = m.IconColor;
                            break;
                        }
                    }
                }
                else
                {
                    Util.Logger.A91Logger.WriteLine("Device " + device.Id + " is missing memberships");
                }
            }

            return ImageFromIconName(icon);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private BitmapImage ImageFromIconName(string value)
        {
            // Resolves the name under the "device" category and the marker base path through the
            // container's color model, then loads the result as a bitmap.
            return new BitmapImage(new Uri(Ioc.Container.GetInstance<IColorModel>().GetAssetPath(value, "device", "pack://application:,,,/MiteRiaNet4;component/Images/Markers/Markers/")));
        }
    }
}
