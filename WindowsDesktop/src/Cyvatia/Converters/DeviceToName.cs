/*
 * Resolves the display name of a device, either from its current membership context or, in the
 * multi-binding form, from the membership matching a given agency id. A device can arrive as an
 * object or as an int id, which is resolved through the device model in the IoC container.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Util.Ioc;

namespace Cyvatia.Converters
{
    /// <summary>
    /// This returns the "name" of a device for converted to a string
    /// </summary>
    public class DeviceToName : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            if(value is int) {
                // An int is treated as a device id and fetched from the device model. The name
                // then comes from the device's current membership context.
                ret = Ioc.Container.GetInstance<IDeviceModel>().GetDevice((int)value).CurrentMembershipContext.AgencyDeviceName;
            }

            if(value is IDevice)
            {
                ret = ((IDevice)value).CurrentMembershipContext.AgencyDeviceName;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// values[0] is the device or its id, and values[1] is the agency id. Any other shape
        /// returns an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            if(values.Count() == 2 && values[1] is int)
            {
                IDevice device = null;
                if (values[0] is int)
                {
                    device = Ioc.Container.GetInstance<IDeviceModel>().GetDevice((int)values[0]);
                }
                if (values[0] is IDevice)
                {
                    device = (IDevice)values[0];
                }

                if(device != null)
                {
                    // Example: with memberships for agencies 5 and 9, a values[1] of 9 gives the
                    // second name. A values[1] of 7 matches neither, so the first membership's
                    // name stays.
                    if (device.Memberships.Count > 0)
                    {
                        //--If there is only 1 membership, use that
                        ret = device.Memberships[0].AgencyDeviceName;

                        //--Find the correct membership
                        foreach (var m in device.Memberships)
                        {
                            if (m.Agency == (int)values[1])
                            {
                                ret = m.AgencyDeviceName;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no memberships the result stays empty, and the gap is only logged.
                        Util.Logger.A91Logger.WriteLine("Device " + device.Id + " is missing memberships");
                    }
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
