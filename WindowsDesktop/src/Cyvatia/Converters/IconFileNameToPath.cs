/*
 * Turns icon file names into device images and, in reverse, turns image paths back into bare
 * names. The multi-binding form chooses a file name from the device's unit icon or from the
 * membership matching the bound agency id. Every image is resolved through the container's icon
 * model under the base images folder.
 */
using MiteRia.Data.Interface;
using MiteRia.Model;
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
    public class IconFileNameToPath : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is cast straight to string and passed on for lookup.
            return ImageFromIconName((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "icon-cyvatia.png";
            if (value is string)
            {
                // Keeps only the last path segment and its text before the first dot, so
                // ".../Images/icon-a.png" becomes "icon-a". Non-string input returns the default,
                // which still carries its ".png" extension.
                string[] path = ((string)value).Split('/');
                if (path.Length > 0) {
                    path = path[path.Length - 1].Split('.');
                    if (path.Length > 0)
                    {
                        ret = path[0];
                    }
                }
            }
            return ret;
            
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // This fallback icon is used when the bindings are not a device plus an int agency id,
            // or when the device has no memberships.
            string icon = "icon-cyvatia.png";
            
            if(values.Count() == 2 && values[0] is IDevice && values[1] is int)
            {
                IDevice device = (IDevice)values[0];
                if(device.IsUnit)
                {
                    // Unit icons get ".png" appended here, while membership file names are used as
                    // they are.
                    icon = device.Unit.Icon + ".png";
                }
                else if(device.Memberships.Count > 0)
                {
                    //--Look for membership with the intended organization id, default to first membership
                    icon = device.Memberships[0].IconFileName;
                    // Starts from the first membership's file name and replaces it with that of
                    // the first membership whose agency matches values[1].
                    foreach (IMembership m in device.Memberships)
                    {
                        if (m.Agency == (int)values[1])
                        {
                            icon = m.IconFileName;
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
            // Uses the concrete IconModel from the container with the "device" category, not the
            // color model used for marker colors.
            return new BitmapImage(new Uri(Ioc.Container.GetInstance<IconModel>().GetAssetPath(value, "device", "pack://application:,,,/MiteRiaNet4;component/Images/")));
        }
    }
}
