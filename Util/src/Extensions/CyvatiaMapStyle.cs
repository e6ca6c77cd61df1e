/*
 * Lists the map display styles a caller can pick, including None.
 */
namespace Util.Extensions
{
	public enum CyvatiaMapStyle
	{
		Aerial,
		AerialWithRoads,
		None,
		Road,
		Terrain,
		HighContrast,
	}
}
