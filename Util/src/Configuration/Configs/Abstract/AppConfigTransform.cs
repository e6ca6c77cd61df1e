/*
 * Parses one configuration JSON text into Values at construction; invalid JSON makes the
 * constructor throw.
 */
using Newtonsoft.Json.Linq;

namespace Util.Configuration.Configs.Abstract
{
	public abstract class AppConfigTransform
	{
		protected AppConfigTransform(string json)
		{
			Values = JObject.Parse(json);
		}

		public JObject Values { get; }
	}
}
