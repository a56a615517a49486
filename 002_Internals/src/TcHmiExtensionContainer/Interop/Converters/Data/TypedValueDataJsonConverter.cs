/*
 * Converts TypedValueData to and from a JSON object with a "type" property and a "value" property.
 * Writing switches on the stored type string, either writing the value directly with a matching
 * cast or handing it to one of nine element converters, and falls back to the serializer for any
 * other name. Reading goes through a nested pair reader: it turns the "type" string into a runtime
 * Type using optional name and assembly mappings, a default namespace and a per-instance cache,
 * and then reads "value" according to that Type. The static mapping properties are captured each
 * time an instance is built through Converter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiExtensionContainer.Communication.Data;
using TcHmiExtensionContainer.Interop.Internals.Json;
using TcHmiExtensionContainer.Interop.Internals.Json.Newtonsoft;
using TcHmiExtensionContainer.Interop.Internals.Json.Newtonsoft.Converters;
using TcHmiExtensionContainer.Interop.Internals.Json.Newtonsoft.Extensions;
using TcHmiExtensionContainer.Interop.Internals.Synchronization;
using TcHmiSrv.Core;

namespace TcHmiExtensionContainer.Interop.Converters.Data
{
    internal sealed class TypedValueDataJsonConverter : DirectJsonCreator<TypedValueData>
    {
        /// <summary>
        /// Prefix of the exception message raised when CreateData meets a primitive Type that it
        /// has no reader call for; the Type is appended after it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ErrorMessagePrimitiveTypeNotSupported = "Deserializing JSON failed because the following primitive type is not supported: ";

        /// <summary>
        /// Prefix of the message raised when the "type" property is not a JSON string; the actual
        /// token type is appended after it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ErrorMessageUnexpectedTokenString = "Deserializing JSON failed because of an unexpected JSON token where a string was expected: ";

        /// <summary>
        /// Suffix marking an array type name, for example "int[]"; CreateType strips it, resolves
        /// the element type and then wraps the result with MakeArrayType.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string TypeIdentifierArray = "[]";

        /// <summary>
        /// Wrappers for the element converters; the actual converter is obtained only through Value
        /// in the properties below, at the point of use.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Alarm>> _slowAlarmConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<CommandGroup>> _slowCommandGroupConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Command>> _slowCommandConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Context>> _slowContextConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Event>> _slowEventConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Message>> _slowMessageConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<ResultPair>> _slowResultPairConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Session>> _slowSessionConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

        /// <summary>
        /// Optional map from a name in the JSON to a full type name; may be null, in which case
        /// names are used as they stand.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, string> _typeMappings;

        /// <summary>
        /// Optional map from a namespace to an assembly name that is appended when loading the
        /// type; may be null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, string> _assemblyMappings;

        /// <summary>
        /// Namespace put in front of any resolved name that contains no dot; if it is null or
        /// empty, such names make CreateType throw.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _defaultNamespace;

        /// <summary>
        /// Reads the "type"/"value" pair and calls back into LoadType and CreateData of this
        /// instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypedValueDataJsonPairReader _pairReader;


        /// <summary>
        /// Keyed by the raw name as it appears in JSON, including any "[]" suffix, so "int" and
        /// "int[]" get separate entries. The cache belongs to one instance, so every converter
        /// built through Converter starts empty.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<String, Type> _typeCache = new ConcurrentDictionary<String, Type>();


        /// <summary>
        /// Each of these properties reads Value again on every access instead of storing the
        /// converter in a field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Alarm> AlarmConverter => _slowAlarmConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<CommandGroup> CommandGroupConverter => _slowCommandGroupConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Command> CommandConverter => _slowCommandConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Context> ContextConverter => _slowContextConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Event> EventConverter => _slowEventConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Message> MessageConverter => _slowMessageConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<ResultPair> ResultPairConverter => _slowResultPairConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Session> SessionConverter => _slowSessionConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Value> ValueConverter => _slowValueConverter.Value;
       


        /// <summary>
        /// The factory only reads Converter, so the instance it yields carries whatever
        /// TypeMappings, AssemblyMappings and DefaultNamespace hold at the moment the factory is
        /// run.
        /// </summary>
        public static Slow<TypedValueDataJsonConverter> SlowConverter { get; } = new Slow<TypedValueDataJsonConverter>(() => Converter);

        /// <summary>
        /// Every access builds a new instance with an empty type cache and the current values of
        /// the three static mapping properties. The ResultPair converter comes from this assembly,
        /// and all the others come from the server core library.
        /// </summary>
        public static TypedValueDataJsonConverter Converter => new TypedValueDataJsonConverter(
            // ReSharper disable PossibleNullReferenceException
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectAlarmJsonConverter.SlowAdvancedConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectCommandGroupJsonConverter.SlowAdvancedConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectCommandJsonConverter.SlowAdvancedConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectContextJsonConverter.SlowConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectEventJsonConverter.SlowAdvancedConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectMessageJsonConverter.SlowAdvancedConverter,
            DirectResultPairJsonConverter.SlowConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectSessionJsonConverter.SlowConverter,
            TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct.DirectValueJsonConverter.SlowAdvancedConverter,
            // ReSharper restore PossibleNullReferenceException
            TypeMappings,
            AssemblyMappings,
            DefaultNamespace);

        /// <summary>
        /// The static mappings are read only when an instance is constructed. Setting them later
        /// changes only instances created afterwards, although an instance that stored a dictionary
        /// still sees later changes made inside that same dictionary object.
        /// </summary>
        public static IReadOnlyDictionary<String, String> TypeMappings { get; set; }

        public static IReadOnlyDictionary<String, String> AssemblyMappings { get; set; }

        public static String DefaultNamespace { get; set; }


        /// <summary>
        /// Private, so instances come only from Converter. The nine converter wrappers are
        /// required, while the mappings and the default namespace may be null.
        /// </summary>
        private TypedValueDataJsonConverter(
            ISlow<DirectJsonConverter<Alarm>> slowAlarmConverter,
            ISlow<DirectJsonConverter<CommandGroup>> slowCommandGroupConverter,
            ISlow<DirectJsonConverter<Command>> slowCommandConverter,
            ISlow<DirectJsonConverter<Context>> slowContextConverter,
            ISlow<DirectJsonConverter<Event>> slowEventConverter,
            ISlow<DirectJsonConverter<Message>> slowMessageConverter,
            ISlow<DirectResultPairJsonConverter> slowResultPairConverter,
            ISlow<DirectJsonConverter<Session>> slowSessionConverter,
            ISlow<DirectJsonConverter<Value>> slowValueConverter,            
            IReadOnlyDictionary<String, String> typeMappings, 
            IReadOnlyDictionary<String, String> assemblyMappings,
            String defaultNamespace)
            : base(JsonType.Object)
        {
            _slowAlarmConverter = slowAlarmConverter ?? throw new ArgumentNullException(nameof(slowAlarmConverter));
            _slowCommandGroupConverter = slowCommandGroupConverter ?? throw new ArgumentNullException(nameof(slowCommandGroupConverter));
            _slowCommandConverter = slowCommandConverter ?? throw new ArgumentNullException(nameof(slowCommandConverter));
            _slowContextConverter = slowContextConverter ?? throw new ArgumentNullException(nameof(slowContextConverter));
            _slowEventConverter = slowEventConverter ?? throw new ArgumentNullException(nameof(slowEventConverter));
            _slowMessageConverter = slowMessageConverter ?? throw new ArgumentNullException(nameof(slowMessageConverter));
            _slowResultPairConverter = slowResultPairConverter ?? throw new ArgumentNullException(nameof(slowResultPairConverter));
            _slowSessionConverter = slowSessionConverter ?? throw new ArgumentNullException(nameof(slowSessionConverter));
            _slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));

            _typeMappings = typeMappings;
            _assemblyMappings = assemblyMappings;
            _defaultNamespace = defaultNamespace;
            // Built last, after every field it may reach through this converter has been set.
            _pairReader = new TypedValueDataJsonPairReader(this);
        }


        /// <summary>
        /// Resolves a JSON type name to a Type and throws rather than returning null. Worked
        /// example: for "int[]" the suffix is stripped to give "int". A mapping "int" to
        /// "System.Int32" then gives namespace "System", no assembly is mapped,
        /// Type.GetType("System.Int32", true) returns Int32, and the method returns Int32[].
        /// </summary>
        private Type CreateType(String name)
        {
            // Both null and empty names are reported as ArgumentNullException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }            

            var isArraySpecified = name.EndsWith(TypeIdentifierArray, StringComparison.Ordinal);
            if (isArraySpecified)
            {
                // Only one trailing "[]" is removed, so "int[][]" leaves "int[]" as the name,
                // which is then passed on to the mapping lookup and to Type.GetType.
                name = name.Remove(name.Length - TypeIdentifierArray.Length);
            }

            // A missing mapping is not an error; the name then passes through unchanged. Short
            // aliases such as "bool" or "int", which Serialize writes, therefore resolve on
            // reading only if TypeMappings maps them to full names.
            var fullName = _typeMappings                    == null ? 
                           name                                     : 
                           _typeMappings.ContainsKey(name) ? 
                           _typeMappings[name]             : 
                           name;

            String @namespace;
            // The last dot separates the namespace from the simple name, so "A.B.C" gives the
            // namespace "A.B".
            var    delimiterIndex = fullName.LastIndexOf(Type.Delimiter);
            if (delimiterIndex < 0)
            {
                if (String.IsNullOrEmpty(_defaultNamespace))
                {
                    throw new FormatException($"The full name of the type is in an invalid format: {fullName}");
                }

                // Example: with the default namespace "Demo.Types", the name "Widget" becomes
                // "Demo.Types.Widget" and its namespace becomes "Demo.Types".
                fullName   = $"{_defaultNamespace}{Type.Delimiter}{fullName}";
                @namespace = _defaultNamespace;
            }
            else
            {
                @namespace = fullName.Substring(0, delimiterIndex);
            }

            // The assembly is looked up by namespace, not by type name, so every type in a mapped
            // namespace loads from the same assembly.
            var assembly = _assemblyMappings                    == null ? 
                           null                                         : 
                           _assemblyMappings.ContainsKey(@namespace) ? 
                           _assemblyMappings[@namespace]             : 
                           null;

            // With throwOnError set to true, a name that cannot be resolved throws instead of
            // yielding null. The exception escapes through LoadType without being cached, so the
            // same name is tried again on the next read.
            var type = Type.GetType(String.IsNullOrEmpty(assembly) ? fullName : $"{fullName}, {assembly}", true);
            
            return isArraySpecified ? type.MakeArrayType() : type;
        }

        /// <summary>
        /// Throws early on a null or empty name, because ConcurrentDictionary rejects a null key.
        /// Under concurrent first use, CreateType may run more than once for the same name, but
        /// only one result is stored and returned to every caller.
        /// </summary>
        private Type LoadType(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            return _typeCache.GetOrAdd(name, CreateType);
        }

        /// <summary>
        /// Reads the current "value" token as the resolved Type and wraps it together with that
        /// Type. The checks run in a fixed order: primitive types first, then the nine element
        /// types handled by delegated converters, then String, DateTime, TimeSpan and Decimal, and
        /// finally the serializer for anything else.
        /// </summary>
        private TypedValueData CreateData(JsonReader reader, JsonSerializer serializer, Type type)
        {
            Object value;

            // IsPrimitive is false for Decimal, String and DateTime, so those fall through to
            // their own branches further down. It is true for IntPtr and UIntPtr, which have no
            // branch here and reach the exception below.
            if (type.IsPrimitive)
            {
                if (type == typeof(Boolean))
                {
                    value = reader.GetBoolean();
                }
                else if (type == typeof(Byte))
                {
                    value = reader.GetByte();
                }
                else if (type == typeof(SByte))
                {
                    value = reader.GetSByte();
                }
                else if (type == typeof(Char))
                {
                    value = reader.GetChar();
                }
                else if (type == typeof(Single))
                {
                    value = reader.GetSingle();
                }
                else if (type == typeof(Double))
                {
                    value = reader.GetDouble();
                }
                else if (type == typeof(short))
                {
                    value = reader.GetInt16();
                }
                else if (type == typeof(UInt16))
                {
                    value = reader.GetUInt16();
                }
                else if (type == typeof(Int32))
                {
                    value = reader.GetInt32();
                }
                else if (type == typeof(UInt32))
                {
                    value = reader.GetUInt32();
                }
                else if (type == typeof(Int64))
                {
                    value = reader.GetInt64();
                }
                else if (type == typeof(UInt64))
                {
                    value = reader.GetUInt64();
                }
                else
                {
                    throw new JsonDeserializationException($"{ErrorMessagePrimitiveTypeNotSupported}{type}", reader);
                }
            }
            else if (type == typeof(Alarm))
            {
                // The element converters read the value in place, with the reader positioned on
                // the "value" token, and they share the outer serializer.
                value = AlarmConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(Command))
            {
                value = CommandConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(CommandGroup))
            {
                value = CommandGroupConverter.ReadJson(reader, serializer);
            }            
            else if (type == typeof(Context))
            {
                value = ContextConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(Event))
            {
                value = EventConverter.ReadJson(reader, serializer);
            }            
            else if (type == typeof(Message))
            {
                value = MessageConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(ResultPair))
            {
                value = ResultPairConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(Session))
            {
                value = SessionConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(Value))
            {
                value = ValueConverter.ReadJson(reader, serializer);
            }
            else if (type == typeof(String))
            {
                value = reader.GetString();
            }                                        
            else if (type == typeof(DateTime))
            {
                value = reader.GetDateTime();
            }                        
            else if (type == typeof(TimeSpan))
            {
                value = reader.GetTimeSpan();
            }
            else if (type == typeof(Decimal))
            {
                value = reader.GetDecimal();
            }
            else
            {
                // Every other type, arrays included, is read by the serializer, so types with
                // custom handling elsewhere rely on the converters registered with it.
                value = reader.ToObject(type, serializer);
            }

            // The result carries the Type object that was resolved, not the original JSON name.
            return new TypedValueData(value, type, false);
        }


        /// <summary>
        /// Writes "type" first and then "value", so the type string appears before the value in the
        /// output JSON. The cases match only exact, case-sensitive strings such as "int" or the
        /// simple names of the element types. Any other string, including full names like
        /// "System.Int32", falls to the serializer.
        /// </summary>
        protected override void Serialize(JsonWriter writer, TypedValueData value, JsonSerializer serializer)
        {
            var type = value.type;
            writer.Write("type", type);

            writer.WritePropertyName("value");
            var         valueValue = value.value;
            // Each cast unboxes the stored object, so its runtime type must match the case
            // exactly. For example, a boxed Int32 under "long" throws InvalidCastException.
            switch (type)
            {                
                case "bool":
                    writer.Write((Boolean)valueValue);
                    break;

                case "byte":
                    writer.Write((Byte)valueValue);
                    break;

                case "sbyte":
                    writer.Write((SByte)valueValue);
                    break;

                case "char":
                    writer.Write((Char)valueValue);
                    break;                

                case "decimal":
                    writer.Write((Decimal)valueValue);
                    break;

                case "double":
                    writer.Write((Double)valueValue);
                    break;

                case "float":
                    writer.Write((Single)valueValue);
                    break;

                case "int":
                    writer.Write((Int32)valueValue);
                    break;

                case "uint":
                    writer.Write((UInt32)valueValue);
                    break;

                case "long":
                    writer.Write((Int64)valueValue);
                    break;

                case "ulong":
                    writer.Write((UInt64)valueValue);
                    break;

                // Hands the untyped object to the writer's Write overload for Object, instead of
                // to the serializer as in the default branch.
                case "object":
                    writer.Write(valueValue);
                    break;

                case "short":
                    writer.Write((Int16)valueValue);
                    break;

                case "ushort":
                    writer.Write((UInt16)valueValue);
                    break;

                case "string":
                    writer.Write((String)valueValue);
                    break;                

                // nameof yields the simple names "DateTime", "TimeSpan", "Alarm" and so on, so
                // these cases expect unqualified names in the type string.
                case nameof(DateTime):
                    writer.Write((DateTime)valueValue);
                    break;                

                case nameof(TimeSpan):
                    writer.Write((TimeSpan)valueValue);
                    break;

                // Delegates to the same converter set that the read side uses, so both directions
                // share one JSON form per element type.
                case nameof(Alarm):
                    AlarmConverter.WriteJson(writer, (Alarm)valueValue, serializer);
                    break;

                case nameof(Command):                    
                    CommandConverter.WriteJson(writer, (Command)valueValue, serializer);
                    break;

                case nameof(CommandGroup):
                    CommandGroupConverter.WriteJson(writer, (CommandGroup)valueValue, serializer);
                    break;
                
                case nameof(Context):
                    ContextConverter.WriteJson(writer, (Context)valueValue, serializer);
                    break;

                case nameof(Event):
                    EventConverter.WriteJson(writer, (Event)valueValue, serializer);
                    break;
                
                case nameof(Message):
                    MessageConverter.WriteJson(writer, (Message)valueValue, serializer);
                    break;

                case nameof(ResultPair):
                    ResultPairConverter.WriteJson(writer, (ResultPair)valueValue, serializer);
                    break;

                case nameof(Session):
                    SessionConverter.WriteJson(writer, (Session)valueValue, serializer);
                    break;

                case nameof(Value):
                    ValueConverter.WriteJson(writer, (Value)valueValue, serializer);
                    break;

                // Any type string not listed above writes the value through the serializer, which
                // picks its format from the value's runtime type rather than from the string.
                default:
                    serializer.Serialize(writer, valueValue);
                    break;
            }
        }


        /// <summary>
        /// Called for a JSON object; the whole object, including both properties, is read by the
        /// pair reader.
        /// </summary>
        protected override TypedValueData CreateFromObject(JsonReader reader, JsonSerializer serializer)
        {
            return _pairReader.ReadPair(reader, serializer);
        }



        /// <summary>
        /// Reads an object whose "type" property is turned into a Type and whose "value" property
        /// is read according to that Type. Both steps are routed back to the owning converter.
        /// </summary>
        private sealed class TypedValueDataJsonPairReader : JsonPairReader<Type, TypedValueData>
        {
            private readonly TypedValueDataJsonConverter _converter;


            /// <summary>
            /// Passes the property names "type" and "value" to the base pair reader.
            /// </summary>
            public TypedValueDataJsonPairReader(TypedValueDataJsonConverter converter)
                : base("type", "value", null)
            {
                _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            }


            /// <summary>
            /// Compares by reference equality of Type, which is enough because the runtime keeps a
            /// single Type object for each loaded type.
            /// </summary>
            protected override Boolean Equals(Type x, Type y)
            {
                return x == y;
            }

            protected override Type ReadType(JsonReader reader, JsonSerializer options)
            {
                var tokenType = reader.TokenType;
                // Only a JSON string is accepted here, so a null or numeric "type" fails with the
                // token type in the message.
                if (tokenType != JsonToken.String)
                {
                    throw new JsonDeserializationException($"{ErrorMessageUnexpectedTokenString}{tokenType}", reader);
                }

                // Goes through the converter's cache, so a repeated name is resolved only once per
                // converter instance.
                return _converter.LoadType(reader.GetString());
            }

            protected override TypedValueData ReadValue(JsonReader reader, JsonSerializer serializer, Type type)
            {
                // The Type read from the "type" property is passed along, so the same name always
                // selects the same read branch in CreateData.
                return _converter.CreateData(reader, serializer, type);
            }
        }
    }
}
