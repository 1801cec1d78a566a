using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Renvarel.Data
{
    /// <summary>
    /// Provides an optional variant of another type.  Optional types are useful when handling objects that have a changeable state;
    /// an example of this is a database row object.  This type enforces safe type access and conversion, but also allows for determining
    /// whether the object has been intentionally altered.  Use &lt;Optional variable name&gt;.IsDirty to test whether a value has been
    /// changed in the source code in any way (even if the value assigned is the same as the default).  Please use &lt;Optional of T&gt;.Value
    /// to get or set the value of the optional object.
    /// </summary>
    /// <typeparam name="T">Type to act as an optional.</typeparam>
    [Serializable]
    [JsonConverter(typeof(OptionalJsonConverter))]
	public readonly struct Optional<T>
	{
        /// <summary>
        /// When true, this optional has been assigned a value within the program.  This means that even if the value assigned is the same default
        /// value, the property is dirty.
        /// </summary>
		public bool IsDirty { get; }

        /// <summary>
        /// Value of the optional type.  Setting this value to null or default will mark the optional as dirty.  Modifying the property of this
        /// value other than readonly properties will not mark this object as dirty and will have no effect on it.
        /// </summary>
		public T Value { get; }

        /// <summary>
        /// Creates a new clean Optional object with the given value.
        /// </summary>
        /// <param name="value">Default value to assign to the optional type.</param>
		public Optional(T value)
		{
			// Explicit construction yields a clean value; only the implicit conversion from T
			// marks it dirty.
			IsDirty = false;
			Value = value;
		}

        /// <summary>
        /// Creates a new optional object with the given value and dirty state.
        /// </summary>
        /// <param name="value">Value to declare as an optional.</param>
        /// <param name="isDirty">Whether the optional will be marked as dirty.</param>
		private Optional(T value, bool isDirty = false)
		{
			// Also reached through reflection from OptionalJsonConverter.ReadJson with isDirty set
			// to true.
			IsDirty = isDirty;
			Value = value;
		}

        /// <summary>
        /// Determines whether two optional objects have the same IsDirty state and value.
        /// </summary>
        /// <param name="other">Another optional object to evaluate against this one.</param>
        /// <returns>True if both objects have the same IsDirty state and value.</returns>
		public override bool Equals(object other)
		{
			// A clean and a dirty optional holding the same value are not equal.
			return other is Optional<T> o
                ? IsDirty == o.IsDirty && Equals(Value, o.Value)
                : false;
		}

        /// <summary>
        /// Creates a hash code for an optional object.
        /// </summary>
        /// <returns>Integer-based hash code.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        /// <summary>
        /// Any assignment of a raw T, including default, produces a dirty optional.
        /// </summary>
        public static implicit operator Optional<T>(T value) => new Optional<T>(value, true);
		public static implicit operator T(Optional<T> value) => value.Value;
	}

    /// <summary>
    /// JsonConverter implementation for an Optional type.  Adds support for GUID and numeric conversions between the value, then unsafely
    /// assigning the object to the Optional constructor.  This is a non-user accessible type.
    /// </summary>
	sealed class OptionalJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Throws InvalidOperationException for a non-generic type, because
			// GetGenericTypeDefinition requires a generic type.
			return objectType.GetGenericTypeDefinition() == typeof(Optional<>);
		}

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object value = reader.Value;  // The current value being read (if strongly typed, this will be the same type as Optional's type).
            Type optionalValueType = objectType.GetGenericArguments()?.FirstOrDefault();  // The type of the optional's value.

            // A string that does not parse as a Guid becomes Guid.Empty instead of failing.
            if (optionalValueType == typeof(Guid) && reader.Value is string valueText)
			{
				if (Guid.TryParse(valueText, out Guid guid))
                    value = guid;
				else
                    value = default(Guid);
			}
            else if ((value != null && value.GetType() != optionalValueType)
                || reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                // Converts JSON primitives to the target type, e.g. Json.NET reads integers as
                // long, which become int for Optional<int>, an enum or a nullable; an object or
                // array is read whole.
                value = serializer.Deserialize(reader, optionalValueType);
            }

            // Values read from JSON are always marked dirty.
            return Activator.CreateInstance(objectType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { value, true }, null);
        }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PropertyInfo propertyInfo = value.GetType().GetProperty("Value");
            // Only the wrapped value is written, so the IsDirty state is not part of the JSON.
            writer.WriteValue(propertyInfo.GetValue(value));
        }
    }
}
