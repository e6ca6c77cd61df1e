/*
 * Shows an element when the bound boolean is false and collapses it when true, the mirror of the
 * plain boolean converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True, null and non-bool input all collapse the element.
            Visibility ret = Visibility.Collapsed;
            if (value is bool && (bool)value == false)
            {
                ret = Visibility.Visible;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Collapsed maps back to true; Visible and Hidden give false.
            bool ret = false;
            if (value is Visibility && (Visibility)value == Visibility.Collapsed)
            {
                ret = true;
            }
            return ret;
        }
    }
}
