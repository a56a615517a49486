/*
 * Pairs a value with its type and a type-name converter in a TypedValueData struct, the form in
 * which command arguments and return values are stored. The Create overloads differ in how the
 * type is chosen and whether validation is requested.
 */
using System;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientTypedValue
    {
        internal ClientTypedValue(TypedValueData data)
        {
            TypedValueData = data;
        }

        private ClientTypedValue(Object value, Type type, Converter<Type, String> converter, Boolean validate) : this(new TypedValueData(value, type, converter, validate))
        {
        }

        internal TypedValueData TypedValueData { get; }
        
        public Object Value => TypedValueData.Value;

        /// <summary>
        /// An explicit type requests validation. Without one, the runtime type is used without
        /// validation, so Create(5, null, c) records Int32; when both are null, it throws.
        /// </summary>
        public static ClientTypedValue Create(Object value, Type type, Converter<Type, String> converter)
        {
            if ((value == null) && (type == null))
                throw new ArgumentNullException("value");

            return new ClientTypedValue(value, type ?? value.GetType(), converter, type != null);
        }

        public static ClientTypedValue Create<T>(T value, Func<T, Type> retriever, Converter<Type, String> converter)
        {
            retriever.ThrowIfNull(nameof(retriever));

            return ClientTypedValue.Create(value, retriever(value), converter);
        }

        /// <summary>
        /// Uses the static type: Create&lt;object&gt;("x", c) records Object, not String.
        /// </summary>
        public static ClientTypedValue Create<T>(T value, Converter<Type, String> converter) => new ClientTypedValue(value, typeof(T), converter, false);

        /// <summary>
        /// Null is replaced by an empty string, so the stored value is never null.
        /// </summary>
        public static ClientTypedValue Create(String value, Converter<Type, String> converter) => new ClientTypedValue(value ?? String.Empty, typeof(String), converter, false);
    }
}
