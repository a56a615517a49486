/*
 * Converts a CommandData to and from a JSON object whose keys are type, method, domain, arguments
 * and returnValue. Serialize always writes type and method, then adds arguments and returnValue
 * only when they are present. Reading is split by token kind: string values go to
 * DeserializeString and nested objects go to DeserializeObject. Every typed value goes through the
 * TypedValueDataJsonConverter passed in, and the arguments dictionary converter wraps that same
 * instance, so single values and dictionary entries are written the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiExtensionContainer.Interop.Communication.Json;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Data.Converters
{
    internal sealed class CommandDataJsonConverter : ConstrainedDirectJsonConverter<CommandData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameType = "type";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameMethod = "method";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameArguments = "arguments";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameReturnValue = "returnValue";

        /// <summary>
        /// Shared with the dictionary converter below, so every TypedValueData in a command goes
        /// through this one instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypedValueDataJsonConverter _typedValueDataConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypedValueDataDictionaryJsonConverter _typedValueDataDictionaryConverter;

        public CommandDataJsonConverter(TypedValueDataJsonConverter typedValueDataConverter)
            : base(JsonType.Object)
        {
            // The null check runs before the dictionary converter is built from this argument, so
            // a null argument fails with ArgumentNullException instead of producing a converter
            // that wraps null.
            _typedValueDataConverter = typedValueDataConverter ?? throw new ArgumentNullException(nameof(typedValueDataConverter));
            // Built once here around the same typed-value converter, so each dictionary entry is
            // read and written exactly like returnValue.
            _typedValueDataDictionaryConverter = new TypedValueDataDictionaryJsonConverter(_typedValueDataConverter);
        }

        /// <summary>
        /// The set given to the base class holds only type and method. Arguments, returnValue and
        /// domain are handled below but are not in it.
        /// </summary>
        protected override HashSet<string> PropertyNames => [PropertyNameType, PropertyNameMethod];

        protected override void Serialize(JsonWriter writer, CommandData value, JsonSerializer serializer)
        {
            writer.Write(PropertyNameType, value._type);
            writer.Write(PropertyNameMethod, value._method);
            var arguments = value._arguments;

            // A null dictionary leaves the arguments key out entirely. A non-null but empty
            // dictionary is still written.
            if (arguments is not null)
            {
                writer.WritePropertyName(PropertyNameArguments);
                _typedValueDataDictionaryConverter.WriteJsonGeneric(writer, arguments, serializer);
            }

            var returnValue = value._returnValue;

            // returnValue is nullable. When it has no value, the key is left out rather than
            // written as null.
            if (returnValue.HasValue)
            {
                writer.WritePropertyName(PropertyNameReturnValue);
                _typedValueDataConverter.WriteJsonGeneric(writer, returnValue.GetValueOrDefault(), serializer);
            }
        }

        /// <summary>
        /// Called for keys whose value is a JSON object. Arguments goes through the dictionary
        /// converter and returnValue through the typed-value converter; any other key returns false
        /// so the caller deals with it.
        /// </summary>
        protected override bool DeserializeObject(ref CommandData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            switch (propertyName)
            {
                case PropertyNameArguments:
                    // The null-forgiving operator only silences the compiler; whatever the
                    // dictionary converter returns is stored as is.
                    existingValue._arguments = _typedValueDataDictionaryConverter.ReadJsonGeneric(reader, serializer)!;
                    break;
                case PropertyNameReturnValue:
                    existingValue._returnValue = _typedValueDataConverter.ReadJsonGeneric(reader, serializer);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Called for string values. Type, method and domain are copied exactly as given, so an
        /// empty string stays empty rather than becoming null.
        /// </summary>
        protected override bool DeserializeString(ref CommandData existingValue, string propertyName, string value)
        {
            switch (propertyName)
            {
                case PropertyNameType:
                    existingValue._type = value;
                    break;
                case PropertyNameMethod:
                    existingValue._method = value;
                    break;
                case PropertyNameDomain:
                    existingValue._domain = value;
                    break;
                default:
                    return false;
            }

            return true;
        }

        private sealed class TypedValueDataDictionaryJsonConverter : DirectDictionaryJsonConverter<TypedValueData>
        {
            public TypedValueDataDictionaryJsonConverter(DirectJsonConverter<TypedValueData> converter)
                : base(converter)
            {
                // Nothing to do.
            }
        }
    }
}
