/*
 * Turns DirectJsonConverter's create mode into one factory method per JSON token kind. Read hands
 * the first token of the value to a sealed Deserialize override, which calls the matching
 * CreateFrom method and stores its result as the whole value; Read then returns that value. A
 * subclass overrides only the CreateFrom methods for the token kinds it accepts. The remaining
 * methods throw NotImplementedException, which Read rewraps as a JsonException naming the target
 * type.
 */
using System;
using System.Text.Json;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Converters
{
    /// <summary>
    /// Always builds the base in create mode, so ExistingValue is never consulted and each read
    /// yields a newly created T.
    /// </summary>
    internal abstract class DirectJsonCreator<T> : DirectJsonConverter<T>
    {
        protected DirectJsonCreator(JsonType jsonType) : base(jsonType, true)
        {
        }

        /// <summary>
        /// Called with the reader on the object's start token. The override must read through the
        /// matching end token, because Read returns right after and the serializer expects the
        /// reader to stop there.
        /// </summary>
        protected virtual T CreateFromObject(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an object is not implemented.");
        }

        /// <summary>
        /// Same contract as CreateFromObject, for an array and its end token.
        /// </summary>
        protected virtual T CreateFromArray(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array is not implemented.");
        }

        protected virtual T CreateFromBool(bool value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a boolean value is not implemented.");
        }

        /// <summary>
        /// Receives any JSON number, integral or fractional, as the IConvertible that Read builds
        /// from it.
        /// </summary>
        protected virtual T CreateFromNumber(IConvertible value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an integer is not implemented.");
        }

        protected virtual T CreateFromString(string value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a string is not implemented.");
        }

        protected virtual T CreateFromBytes(byte[] value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array of bytes is not implemented.");
        }

        /// <summary>
        /// Reached only when the options do not skip nulls; otherwise Read treats the null as
        /// handled and returns default.
        /// </summary>
        protected virtual T CreateFromNull()
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a null value is not implemented.");
        }

        /// <summary>
        /// In create mode Read passes a null property name for the top-level token. A non-null name
        /// would mean a token inside an object, which this class never builds piecewise, so it
        /// raises ArgumentException, and Read rewraps that as a JsonException. The other overrides
        /// below follow the same rule.
        /// </summary>
        protected sealed override bool DeserializeObject(ref T existingValue, string propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options, ref IDirectJsonValidator validator)
        {
            if (propertyName == null) {
                existingValue = CreateFromObject(ref reader, options);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeArray(ref T existingValue, string propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            if (propertyName == null) {
                existingValue = CreateFromArray(ref reader, options);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeBool(ref T existingValue, string propertyName, bool value)
        {
            if (propertyName == null) {
                existingValue = CreateFromBool(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeNumber(ref T existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            if (propertyName == null) {
                existingValue = CreateFromNumber(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeString(ref T existingValue, string propertyName, string value)
        {
            if (propertyName == null) {
                existingValue = CreateFromString(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeNull(ref T existingValue, string propertyName)
        {
            if (propertyName == null) {
                existingValue = CreateFromNull();

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }
    }
}
