/*
 * Three WPF value converters for bindings. StringToBrushColor turns one of five lowercase color
 * names into a new SolidColorBrush and falls back to orange. XmppConnectionStatusToColor maps each
 * XMPP.Data.ConnectionStatus value to a hex color string. XmppConnectionStatusToString maps each
 * status to its name. Both status converters map their strings back to a status, with Disconnected
 * as the fallback. None of the converters keeps any fields.
 */
using System;
using System.Windows.Data;

namespace Cyvatia.Converters
{
    public class StringToBrushColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new brush is created on every call. Orange is the result for null, for a
            // non-string value, and for any string outside the five cases below.
            System.Windows.Media.Brush brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Orange };

            if (value != null && value is string)
            {
                // The match is exact and case-sensitive, so "Blue" or "blue " falls through to the
                // orange default.
                switch (value as string)
                {
                    case "blue":
                        brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Blue };
                        break;
                    case "gray":
                        brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Gray };
                        break;
                    case "green":
                        brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Green };
                        break;
                    case "orange":
                        brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Orange };
                        break;
                    case "red":
                        brush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Red };
                        break;
                }
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back ignores its input and yields an empty string.
            return "";
        }
    }

    /// <summary>
    /// XMPP.Data.ConnectionStatus to Color value converter
    /// </summary>
    public class XmppConnectionStatusToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a ConnectionStatus, including null, returns this default.
            var response = "Red";

            // A status value not named in the switch also keeps the default.
            if (value is XMPP.Data.ConnectionStatus)
            {
                switch ((XMPP.Data.ConnectionStatus)value)
                {
                    case XMPP.Data.ConnectionStatus.Connected:
                        response = "#42f483";
                        break;

                    case XMPP.Data.ConnectionStatus.Delayed:
                        response = "#F4EB42";
                        break;

                    case XMPP.Data.ConnectionStatus.Connecting:
                        response = "#CEf442";
                        break;
                    // Reconnecting and Disconnected share one color string, so converting back
                    // cannot tell them apart.
                    case XMPP.Data.ConnectionStatus.Reconnecting:
                        response = "#F45641";
                        break;
                    case XMPP.Data.ConnectionStatus.Disconnected:
                        response = "#F45641";
                        break;
                }
            }

            return response;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value, and any string outside the four cases, converts back to
            // Disconnected.
            var response = XMPP.Data.ConnectionStatus.Disconnected;

            if (value is string)
            {
                // Matching is ordinal and case-sensitive, so strings must match exactly as Convert
                // writes them. For example, "#cef442" converts back to Disconnected, not
                // Connecting.
                switch ((string)value)
                {
                    case "#42f483":
                        response = XMPP.Data.ConnectionStatus.Connected;
                        break;

                    case "#F4EB42":
                        response = XMPP.Data.ConnectionStatus.Delayed;
                        break;

                    case "#CEf442":
                        response = XMPP.Data.ConnectionStatus.Connecting;
                        break;

                    // Convert produces this string for both Reconnecting and Disconnected, so a
                    // round trip starting from Reconnecting comes back as Disconnected.
                    case "#F45641":
                        response = XMPP.Data.ConnectionStatus.Disconnected;
                        break;
                }
            }

            return response;
        }
    }

    /// <summary>
    /// XMPP.Data.ConnectionStatus to String value converter
    /// </summary>
    public class XmppConnectionStatusToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-status input, including null, returns this default rather than a status name.
            var response = "Red";

            if (value is XMPP.Data.ConnectionStatus)
            {
                switch ((XMPP.Data.ConnectionStatus)value)
                {
                    case XMPP.Data.ConnectionStatus.Connected:
                        response = "Connected";
                        break;

                    case XMPP.Data.ConnectionStatus.Delayed:
                        response = "Delayed";
                        break;

                    case XMPP.Data.ConnectionStatus.Connecting:
                        response = "Connecting";
                        break;
                    case XMPP.Data.ConnectionStatus.Reconnecting:
                        response = "Reconnecting";
                        break;
                    case XMPP.Data.ConnectionStatus.Disconnected:
                        response = "Disconnected";
                        break;
                }
            }

            return response;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each of the five names round-trips exactly with Convert, matched case-sensitively.
            // Unmatched or non-string input converts back to Disconnected.
            var response = XMPP.Data.ConnectionStatus.Disconnected;

            if (value is string)
            {
                switch ((string)value)
                {
                    case "Connected":
                        response = XMPP.Data.ConnectionStatus.Connected;
                        break;

                    case "Delayed":
                        response = XMPP.Data.ConnectionStatus.Delayed;
                        break;

                    case "Connecting":
                        response = XMPP.Data.ConnectionStatus.Connecting;
                        break;

                    case "Reconnecting":
                        response = XMPP.Data.ConnectionStatus.Reconnecting;
                        break;

                    case "Disconnected":
                        response = XMPP.Data.ConnectionStatus.Disconnected;
                        break;
                }
            }

            return response;
        }
    }
}
