/*
 * Turns an integer alert id into its description by asking the alert model, which is resolved from
 * the IoC container on each call. Anything that is not an int, or an id whose description is null,
 * gives an empty string.
 */
using System;
using System.Windows.Data;
using Util.Ioc;
using MiteRia.Model.Interface;

namespace Cyvatia.Converters
{
public class AlertIdToDescription : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value != null && value is int)
        {
            IAlertModel alertModel = Ioc.Container.GetInstance<IAlertModel>();

            string description = alertModel.GetAlertDescription((int)value);

            return (description == null ? "" : description);
        }
        else
        {
            return "";
        }
}

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return -1;
    }
}
}
