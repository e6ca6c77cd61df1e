/*
 * Wraps a single value in a named type that compares by its value and is written to JSON as the
 * bare value. The converter finds TValue by walking up the base classes to CustomValueType<,> and
 * serializes Value by reflection. When reading, it builds the wrapper through a one-argument
 * constructor, which may be non-public.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Generic
{
	[JsonConverter(typeof(CustomValueTypeConverter))]
	public abstract class CustomValueType<TCustom, TValue> where TCustom : CustomValueType<TCustom, TValue>
	{
		protected readonly TValue _value;

		protected CustomValueType(TValue value)
		{
			_value = value;
		}

		public TValue Value { get { return _value; } }

		public override bool Equals(object obj)
		{
			// Equality needs the same TCustom, because obj must be that closed base type; two
			// wrappers of different kinds over the same value differ.
			return obj is CustomValueType<TCustom, TValue> other && Equals(_value, other._value);
		}

		public override int GetHashCode()
		{
			return _value == null ? 0 : _value.GetHashCode();
		}
	}

	public class CustomValueTypeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return ValueType(objectType) != null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value.GetType().GetProperty("Value").GetValue(value));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null yields null without calling a constructor.
			if (reader.TokenType == JsonToken.Null)
				return null;
			object value = serializer.Deserialize(reader, ValueType(objectType));
			return Activator.CreateInstance(objectType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { value }, null);
		}

		private static Type ValueType(Type type)
		{
			for (; type != null; type = type.BaseType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(CustomValueType<,>))
					return type.GetGenericArguments()[1];
			}
			return null;
		}
	}
}
