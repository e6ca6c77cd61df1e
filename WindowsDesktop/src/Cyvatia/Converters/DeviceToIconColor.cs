using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cyvatia.Converters
{
    /// <summary>
    /// Builds the brush for a device icon. The single-value form uses the device's current color;
    /// the multi-value form uses the color of the membership for a given agency.
    /// </summary>
    public class DeviceToIconColor : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BrushConverter converter = new System.Windows.Media.BrushConverter();
            // Blue is returned only when the input is not a device.
            SolidColorBrush ret = (SolidColorBrush)converter.ConvertFromString("Blue");

            if (value is IDevice)
            {
                IDevice device = (IDevice)value;
                // The channels stay zero for units, so units get a fully transparent brush.
                byte A = 0;
                byte R = 0;
                byte G = 0;
                byte B = 0;
                //--Units don't have colors
                if (device.IsUnit == false)
                {
                    string hex = Util.Ioc.Ioc.Container.GetInstance<IColorModel>().GetHexValue(device.CurrentIconColor);
                    // The hex string is read as "#AARRGGBB" and must be at least 9 characters
                    // long, or Substring throws. For example, "#FF0000FF" gives opaque blue.
                    A = byte.Parse(hex.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                    R = byte.Parse(hex.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                    G = byte.Parse(hex.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
                    B = byte.Parse(hex.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
                }

                ret = new System.Windows.Media.SolidColorBrush(Color.FromArgb(A, R, G, B));
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            BrushConverter converter = new System.Windows.Media.BrushConverter();
            SolidColorBrush ret = (SolidColorBrush)converter.ConvertFromString("Blue");

            // Expects [device, agency id].
            if (values.Count() == 2 && values[0] is IDevice && values[1] is int)
            {
                IDevice device = (IDevice)values[0];
                byte A = 0;
				byte R = 0;
				byte G = 0;
				byte B = 0;
				//--Units don't have colors
				if (device.IsUnit == false)
                {
                    // The first membership whose agency matches wins. With no match, the brush
                    // stays transparent.
                    foreach(IMembership m in device.Memberships)
                    {
                        if(m.Agency == (int)values[1])
                        {
                            string hex = Util.Ioc.Ioc.Container.GetInstance<IColorModel>().GetHexValue(m.IconColor);
                            A = byte.Parse(hex.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                            R = byte.Parse(hex.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
						    G = byte.Parse(hex.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
						    B = byte.Parse(hex.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
                            break;
                        }
                    }
				}

                ret = new System.Windows.Media.SolidColorBrush(Color.FromArgb(A, R, G, B));
			}
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
