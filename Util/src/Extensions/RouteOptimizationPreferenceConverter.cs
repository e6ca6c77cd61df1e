/*
 * Converts map enums to and from text. Styles keep their enum name and routing modes are
 * lowercased. Parsing ignores case and falls back to Road or Ground when it fails.
 */
using System;

namespace Util.Extensions
{
	public static class RouteOptimizationPreferenceConverter
	{
		public static string ToPlainString(CyvatiaMapStyle style)
		{
			return style.ToString();
		}

		public static string ToPlainString(CyvatiaMapRoutingMode mode)
		{
			return mode.ToString().ToLowerInvariant();
		}

		public static CyvatiaMapStyle StringToCyvatiaMapStyle(string value)
		{
			return Enum.TryParse(value, true, out CyvatiaMapStyle style) ? style : CyvatiaMapStyle.Road;
		}

		public static CyvatiaMapRoutingMode StringToCyvatiaMapRoutingMode(string value)
		{
			return Enum.TryParse(value, true, out CyvatiaMapRoutingMode mode) ? mode : CyvatiaMapRoutingMode.Ground;
		}
	}
}
