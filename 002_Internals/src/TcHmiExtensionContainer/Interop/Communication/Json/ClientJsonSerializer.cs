/*
 * Reads JSON into a given CLR type and writes values under a given type name. Deserialize
 * dispatches on the type: primitives, string, DateTime, TimeSpan and decimal go through reader
 * helpers, then registered direct converters, then Newtonsoft's generic ToObject. Serialize
 * dispatches on the name: C# keyword names plus DateTime and TimeSpan are written directly. Any
 * other name is resolved by LoadType and sent to a direct converter or the JsonSerializer.
 * LoadType caches resolved names in a concurrent dictionary shared by all callers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

using Internals.Json.Newtonsoft;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;

using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Json
{
    internal sealed class ClientJsonSerializer : IClientJsonSerializer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string TypeIdentifierArray = "[]";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string DefaultNamespace = "TcHmiSrv.Core";

        /// <summary>
        /// Optional map from namespace to assembly name, used to qualify resolved type names.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, string> _assemblyMappings;
        /// <summary>
        /// Required; keyed by exact CLR type, so a converter registered for a base type is not used
        /// for derived types.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<Type, IDirectJsonConverter> _converters;
        /// <summary>
        /// Optional map from a received type name, without its array suffix, to the name actually
        /// resolved.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, string> _typeMappings;
        /// <summary>
        /// Keyed by the name as received, including any "[]" suffix; failed resolutions throw and
        /// are not stored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<string, Type> _typeCache = new ConcurrentDictionary<string, Type>();

        public ClientJsonSerializer(IReadOnlyDictionary<Type, IDirectJsonConverter> converters, IReadOnlyDictionary<string, string> typeMappings, IReadOnlyDictionary<string, string> assemblyMappings)
        {
            _converters = converters ?? throw new ArgumentNullException(nameof(converters));
            _typeMappings = typeMappings;
            _assemblyMappings = assemblyMappings;
        }

        Type IClientJsonSerializer.LoadType(String typeName) => LoadType(typeName);

        Object IClientJsonSerializer.Deserialize(JsonReader reader, JsonSerializer serializer, Type type)
        {
            // Each primitive is read with its matching reader helper; IntPtr and UIntPtr, the only
            // primitives not listed, reach the exception.
            if (type.IsPrimitive)
            {
                if (type == typeof(Boolean))
                    return reader.GetBoolean();

                if (type == typeof(Byte))
                    return reader.GetByte();

                if (type == typeof(SByte))
                    return reader.GetSByte();

                if (type == typeof(Char))
                    return reader.GetChar();

                if (type == typeof(Single))
                    return reader.GetSingle();

                if (type == typeof(Double))
                    return reader.GetDouble();

                if (type == typeof(Int16))
                    return reader.GetInt16();

                if (type == typeof(UInt16))
                    return reader.GetUInt16();

                if (type == typeof(Int32))
                    return reader.GetInt32();

                if (type == typeof(UInt32))
                    return reader.GetUInt32();

                if (type == typeof(Int64))
                    return reader.GetInt64();

                if (type == typeof(UInt64))
                    return reader.GetUInt64();

                var message = $"Deserializing JSON failed because the following primitive type is not supported: {type}";
                throw new JsonDeserializationException(message, reader);
            }

            if (type == typeof(String))
                return reader.GetString();

            if (type == typeof(DateTime))
                return reader.GetDateTime();

            if (type == typeof(TimeSpan))
                return reader.GetTimeSpan();

            if (type == typeof(Decimal))
                return reader.GetDecimal();

            // Any other type goes to a converter registered for exactly that type, or else to the
            // serializer's generic conversion.
            if (!_converters.TryGetValue(type, out var converter))
                return reader.ToObject(type, serializer);

            return converter.ReadJson(reader, serializer);
        }

        /// <summary>
        /// The casts unbox to the exact type, so the name must match the boxed value: "int" with a
        /// boxed Int64 throws InvalidCastException. A null typeName falls to the default branch and
        /// reaches LoadType's check.
        /// </summary>
        void IClientJsonSerializer.Serialize(JsonWriter writer, Object obj, JsonSerializer serializer, string typeName)
        {
            switch (typeName)
            {
                case "bool":
                    writer.Write((Boolean)obj);
                    break;
                case "byte":
                    writer.Write((Byte)obj);
                    break;
                case "sbyte":
                    writer.Write((SByte)obj);
                    break;
                case "char":
                    writer.Write((Char)obj);
                    break;
                case "decimal":
                    writer.Write((Decimal)obj);
                    break;
                case "double":
                    writer.Write((Double)obj);
                    break;
                case "float":
                    writer.Write((Single)obj);
                    break;
                case "int":
                    writer.Write((Int32)obj);
                    break;
                case "uint":
                    writer.Write((UInt32)obj);
                    break;
                case "long":
                    writer.Write((Int64)obj);
                    break;
                case "ulong":
                    writer.Write((UInt64)obj);
                    break;
                case "object":
                    writer.Write(obj);
                    break;
                case "short":
                    writer.Write((Int16)obj);
                    break;
                case "ushort":
                    writer.Write((UInt16)obj);
                    break;
                case "string":
                    writer.Write((String)obj);
                    break;
                case "DateTime":
                    writer.Write((DateTime)obj);
                    break;
                case "TimeSpan":
                    writer.Write((TimeSpan)obj, serializer);
                    break;
                default:
                    {
                        // A name outside the list is resolved first. A full name such as
                        // "System.TimeSpan" resolves to TimeSpan and is written the same way as
                        // "TimeSpan".
                        var type = LoadType(typeName);
                        if (type == typeof(TimeSpan))
                            writer.Write((TimeSpan)obj, serializer);
                        else if (_converters.TryGetValue(type, out var converter))
                            converter.WriteJson(writer, obj, serializer);
                        else
                            serializer.Serialize(writer, obj);
                    }
                    break;
            }
        }

        /// <summary>
        /// Example with no mappings: "Foo[]" loses its suffix, and "Foo" has no dot, so it becomes
        /// "TcHmiSrv.Core.Foo" in namespace "TcHmiSrv.Core". If that namespace maps to an assembly,
        /// the assembly name is appended after a comma. Type.GetType then loads the type or throws,
        /// and the array type of the result is returned.
        /// </summary>
        private Type CreateType(string name)
        {
            name.ThrowIfNullOrEmpty(nameof(name));

            var isArray = name.EndsWith(TypeIdentifierArray, StringComparison.Ordinal);
            if (isArray)
                name = name.Remove(name.Length - TypeIdentifierArray.Length);

            // Mappings apply to the element name, after the suffix is removed, and may yield a
            // name that already has a namespace.
            var typeName = _typeMappings?.GetValueOrDefault(name) ?? name;

            String @namespace;

            var index = typeName.LastIndexOf(Type.Delimiter);
            if (index < 0)
            {
                typeName = DefaultNamespace + Type.Delimiter + typeName;
                @namespace = DefaultNamespace;
            }
            else
            {
                @namespace = typeName.Substring(0, index);
            }

            var assemblyName = _assemblyMappings?.GetValueOrDefault(@namespace);

            var type = Type.GetType(String.IsNullOrEmpty(assemblyName) ? typeName : $"{typeName}, {assemblyName}", true);
            return isArray ? type.MakeArrayType() : type;
        }

        /// <summary>
        /// Under concurrent first calls, GetOrAdd may run CreateType more than once for the same
        /// name, but only one result is kept.
        /// </summary>
        private Type LoadType(String typeName)
        {
            typeName.ThrowIfNullOrEmpty(nameof(typeName));

            return _typeCache.GetOrAdd(typeName, CreateType);
        }
    }
}
