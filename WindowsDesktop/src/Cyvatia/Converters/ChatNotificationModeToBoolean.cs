/*
 * Turns a chat notification mode into an on/off boolean for a toggle and back, with both unmuted
 * modes mapping to true.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvatia.Converters
{
	/// <summary>
	/// Convert a ChatNotificationModes value to a boolean
	/// </summary>
	public class ChatNotificationModeToBoolean : IValueConverter
	{
		
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Stays false for null input, non-mode input, Mute and any mode not listed below.
			bool ret = false;
			if(value != null && value is ChatNotificationModes)
			{
				switch ((ChatNotificationModes)value)
				{
						case ChatNotificationModes.Mute:
						ret = false;
						break;
						case ChatNotificationModes.UnmuteUnread:
						ret = true;
						break;
						case ChatNotificationModes.Unmute:
						ret = true;
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Convert a boolean back to a ChatNotificationModes value
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// True maps back to Unmute, never to UnmuteUnread, so UnmuteUnread becomes Unmute
			// after a round trip through this converter. Non-bool input gives Mute.
			ChatNotificationModes ret = ChatNotificationModes.Mute;
			if (value != null && value is bool)
			{

				if ((bool)value == true)
				{
					ret = ChatNotificationModes.Unmute;
				}
				else
				{
					ret = ChatNotificationModes.Mute;
				}
			}
			return ret;
		}
	}
}
