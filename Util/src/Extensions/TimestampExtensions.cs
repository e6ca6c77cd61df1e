/*
 * Converts between DateTime and whole Unix seconds in UTC. The int cast drops fractions, and
 * ToDateTime returns local time.
 */
using System;

namespace Util.Extensions
{
	public static class TimestampExtensions
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static int ToUnixTimeStamp(this DateTime dateTime)
		{
			return (int)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
		}

		public static DateTime ToDateTime(this int unixTimeStamp)
		{
			return Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
		}
	}
}
