/*
 * Formats the distance to a coordinate in the device's chosen measurement system, measured either
 * from the current position or between two bound coordinates. The position and the settings come
 * from the IoC container, and the distance text comes from the shared coordinate helper.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.MathHelpers;
using MiteRia.Model.Interface;
using Util.Ioc;
using Util.StatusResponse;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class PositionToDistance : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ICyvatiaCoordinate)
            {
                // The current position is fetched on every conversion. If it cannot be obtained,
                // the distance shows as an empty string.
                IStatusResponse<ICyvatiaCoordinate> response = Ioc.Container.GetInstance<IPositionModel>().GetCurrentCoordinates();
                if (response.Success)
                {
                    IDeviceSettingsModel deviceSettings = Ioc.Container.GetInstance<IDeviceSettingsModel>();
                    return CoordinateMath.HumanReadableDistance(response.Result, (ICyvatiaCoordinate)value, deviceSettings.GetMeasurementSystem());
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back yields null rather than throwing.
            return null;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            // Needs exactly two coordinates. The distance runs from values[0] to values[1], and
            // any other shape gives an empty string.
            if (values.Count() == 2 && values[0] is ICyvatiaCoordinate && values[1] is ICyvatiaCoordinate)
            {
                IDeviceSettingsModel deviceSettings = Ioc.Container.GetInstance<IDeviceSettingsModel>();
                ret = CoordinateMath.HumanReadableDistance((ICyvatiaCoordinate)values[0], (ICyvatiaCoordinate)values[1], deviceSettings.GetMeasurementSystem());
            }

            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
