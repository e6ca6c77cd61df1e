/*
 * Splits a device code at its first hyphen: "12-ab-c" gives the id "12" and the key "ab-c".
 * Without a hyphen, the id is the whole code.
 */
namespace Util.Extensions
{
	public static class DeviceCodeExtensions
	{
		public static string GetDeviceId(this string deviceCode)
		{
			int separator = deviceCode?.IndexOf('-') ?? -1;
			return separator < 0 ? deviceCode : deviceCode.Substring(0, separator);
		}

		public static string GetDeviceKey(this string deviceCode)
		{
			int separator = deviceCode?.IndexOf('-') ?? -1;
			return separator < 0 ? "" : deviceCode.Substring(separator + 1);
		}
	}
}
