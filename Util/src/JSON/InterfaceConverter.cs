/*
 * Json.NET converter that reads a value declared as TInterface by deserializing it as TConcrete.
 * CanConvert matches only the exact interface type. Writing serializes the runtime value as usual.
 */
using System;
using Newtonsoft.Json;

namespace Util.JSON
{
	public class InterfaceConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TInterface);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return serializer.Deserialize<TConcrete>(reader);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value);
		}
	}
}
