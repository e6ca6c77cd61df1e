/*
 * Declares a read-only list of colour strings, a lookup of a hex value for a colour, and an asset
 * path builder.
 */
using System.Collections.Generic;

namespace MiteRia.Model.Interface
{
	public interface IColorModel
	{
		List<string> ColorList { get; }
		string GetAssetPath(string asset_name, string asset_type, string url_prefix);
		string GetHexValue(string color);
	}
}
