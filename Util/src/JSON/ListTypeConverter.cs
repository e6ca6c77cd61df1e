/*
 * Json.NET converter for properties typed exactly List<TInterface>. Each element is read as
 * TConcrete, and writing serializes the list as it stands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Util.JSON
{
	public class ListTypeConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(List<TInterface>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null gives null through the ?. operator; otherwise every TConcrete is cast up
			// into a new List<TInterface>.
			return serializer.Deserialize<List<TConcrete>>(reader)?.Cast<TInterface>().ToList();
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value);
		}
	}
}
