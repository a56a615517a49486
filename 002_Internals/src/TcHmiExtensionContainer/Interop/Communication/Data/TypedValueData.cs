/*
 * Pairs a value with the name of its declared type. The constructor can check that the value fits
 * that type before storing it.
 */
using System;

namespace TcHmiExtensionContainer.Interop.Communication.Data
{
    internal struct TypedValueData
    {
        public readonly string Type;

        public readonly object? Value;

        public TypedValueData(object? value, Type type, Converter<Type, string>? converter, bool validate)
        {
            ArgumentNullException.ThrowIfNull(type);

            // A null value always passes, and the check runs only when validate is true.
            if (value is not null && validate)
            {
                var actualType = value.GetType();

                if (type != actualType && !type.IsAssignableFrom(actualType))
                {
                    throw new ArgumentException($"An instance of the specified type '{type}' cannot be assigned to an instance of type '{actualType}'.", nameof(type));
                }
            }

            // Without a converter, the short name is used; for example, typeof(System.Int32) gives
            // "Int32".
            Type = converter is null ? type.Name : converter.Invoke(type);
            Value = value;
        }
    }
}
