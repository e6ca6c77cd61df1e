/*
 * Looks up a device's reply to an alert for display, with the alert and the device bound together.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    class DeviceToAlertResponse : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            // Expects exactly the alert first and the device second; any other shape yields an
            // empty string.
            if(values.Count() == 2 && values[0] is IAlert && values[1] is IDevice)
            {
                IAlert alert = (IAlert)values[0];
                int id = ((IDevice)values[1]).Id;

                // The device Id keys the alert's response dictionary. A missing key or a null
                // entry leaves the empty string.
                if (alert.AllResponses.ContainsKey(id) && alert.AllResponses[id] != null)
                {
                    ret = alert.AllResponses[id];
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
