/*
 * Copies an object by a JSON round trip, so any members Json.NET skips are lost; null gives
 * default.
 */
using Newtonsoft.Json;

namespace Util.Extensions
{
	public static class ObjectExtensions
	{
		public static T DeepClone<T>(this T source)
		{
			return source == null ? default(T) : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
		}
	}
}
