/*
 * Map routing choice between ground travel and aircraft.
 */
namespace Util.Extensions
{
	public enum CyvatiaMapRoutingMode
	{
		Ground,
		Aircraft
	}
}
