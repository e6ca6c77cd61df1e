/*
 * Holds one process-wide SimpleInjector container for registrations and lookups.
 */
using SimpleInjector;

namespace Util.Ioc
{
	public static class Ioc
	{
		public static Container Container { get; } = new Container();
	}
}
