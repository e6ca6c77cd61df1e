/*
 * Json.NET converter for ObservableCollection<TInterface>. It reads a JSON array as
 * List<TConcrete> and wraps it in a new collection, and writes the collection as it stands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Util.JSON
{
	public class ObservableCollectionTypeConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObservableCollection<TInterface>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			List<TConcrete> items = serializer.Deserialize<List<TConcrete>>(reader);
			// A JSON null stays null rather than becoming an empty collection.
			return items == null ? null : new ObservableCollection<TInterface>(items.Cast<TInterface>());
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value);
		}
	}
}
