/*
 * Decides whether a chat message row is shown for an agency in a multi-binding. It expects the
 * agency as the first bound value and the message as the second, and yields Visible only when the
 * agency's Id equals the message's Agency.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MiteRia.Data.Interface;
using MiteRia.Data;
using MiteRia.Model;
using Util.Extensions;
using MiteRia.Model.Interface;

namespace Cyvatia.Converters
{
    public class AgencyChatMessageToVisiblity : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        Visibility visible = Visibility.Collapsed;

        // Fewer than two values, or values of other types such as unset bindings, leave the result
        // at Collapsed.
        if (values.Length > 1 && values[0] is IAgency && values[1] is IChatMessage)
        {
            IAgency agency = (IAgency)values[0];
            IChatMessage message = (IChatMessage)values[1];

            if (agency.Id == message.Agency)
            {
                visible = Visibility.Visible;
            }
            else
            {
                visible = Visibility.Collapsed;
            }
        }

        return visible;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
}
