/*
 * Shared base for converting localizable objects to JSON objects with name, domain, parameters and
 * severity. Name is set directly on the object, domain and severity go through the abstract
 * SetDomain and SetSeverity, and parameters are read and written by a value converter held in an
 * ISlow wrapper. Derived converters call into these overrides for the shared properties and add
 * their own. Each Deserialize override returns false for names it does not handle, so a derived
 * override can try other interpretations.
 */
namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    #region Imports

    using global::Newtonsoft.Json;
    using Internals.Json;
    using Internals.Json.Newtonsoft.Converters;
    using Internals.Json.Newtonsoft.Extensions;
    using Internals.Synchronization;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    #endregion

    internal abstract class DirectLocalizableJsonConverter<TLocalizable, TConverter> : SlowDirectJsonConverter<TLocalizable, TConverter> where TLocalizable : class, ILocalizable where TConverter : DirectJsonConverter<TLocalizable>, new()
    {
        #region Constants

        private const String PropertyNameName = "name";
        private const String PropertyNameDomain = "domain";
        private const String PropertyNameParameters = "parameters";
        private const String PropertyNameSeverity = "severity";

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

        #endregion

        #region Constructors

        protected DirectLocalizableJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter)
            : base(JsonType.Object)
        {
            // A null wrapper throws ArgumentNullException.
            _slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));
        }

        #endregion

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Value> ValueConverter
        {
            get
            {
                return _slowValueConverter.Value;
            }
        }

        /// <summary>
        /// Virtual so that derived converters can extend it. DirectMessageJsonConverter builds a
        /// new set from this one plus timeRaised.
        /// </summary>
        protected override HashSet<String> PropertyNames
        {
            get { return new HashSet<String> { PropertyNameName, PropertyNameDomain, PropertyNameSeverity }; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces rather than merges: the existing dictionary is cleared first and then refilled
        /// in place. A null Value leaves the parameters empty. A value that is neither a Map nor a
        /// Struct throws ArgumentException after the clear, so the old parameters are already gone.
        /// </summary>
        private static void SetParameters(TLocalizable localizable, Value parameters)
        {
            IDictionary<String, Value> localizableParameters = localizable.Parameters;
            localizableParameters.Clear();

            if (parameters != null)
            {
                var valueType = parameters.Type;

                if ((valueType == ValueType.Map) || (valueType == ValueType.Struct))
                {
                    // A Map or Struct Value is enumerated as name/value pairs, and each pair is
                    // copied into the localizable's own dictionary.
                    foreach (var parameter in (IEnumerable<KeyValuePair<String, Value>>)parameters)
                    {
                        localizableParameters.Add(parameter);
                    }
                }
                else
                {
                    throw new ArgumentException(@"The specified parameters must be a map or struct.", PropertyNameParameters);
                }
            }
        }

        protected abstract void SetDomain(TLocalizable localizable, String domain);

        protected abstract void SetSeverity(TLocalizable localizable, Severity severity);

        /// <summary>
        /// Writes name, domain, parameters (only when not null) and severity, the last as the
        /// enum's integer value. DirectMessageJsonConverter appends its own property after this.
        /// </summary>
        protected override void Serialize(JsonWriter writer, TLocalizable value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Property 'name'
            writer.Write(PropertyNameName, value.Name);

            // Property 'domain'
            writer.Write(PropertyNameDomain, value.Domain);

            // Property 'parameters'
            var parameters = value.Parameters;

            if (parameters != null)
            {
                writer.WritePropertyName(PropertyNameParameters);
                ValueConverter.WriteJsonGeneric(writer, parameters, serializer);
            }

            // Property 'severity'
            writer.Write(PropertyNameSeverity, Convert.ToInt32(value.Severity, CultureInfo.InvariantCulture));
        }

        protected override Boolean DeserializeObject(ref TLocalizable existingValue, String propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameParameters:
                    // The nested JSON is first read into a Value and then copied by SetParameters,
                    // which also enforces the Map/Struct rule.
                    SetParameters(existingValue, ValueConverter.ReadJsonGeneric(reader, serializer));
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// There is no null check here, so handling of a null existingValue is left to SetSeverity.
        /// The Message override throws ArgumentNullException.
        /// </summary>
        protected override Boolean DeserializeNumber(ref TLocalizable existingValue, String propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            switch (propertyName)
            {
                case PropertyNameSeverity:
                    // Any integer is cast to Severity without a range check, which mirrors the
                    // integer written by Serialize.
                    SetSeverity(existingValue, (Severity)Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected override Boolean DeserializeString(ref TLocalizable existingValue, String propertyName, String value)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameName:
                    existingValue.Name = value;
                    break;

                case PropertyNameDomain:
                    // The domain goes through the derived class rather than being set directly.
                    SetDomain(existingValue, value);
                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion
    }
}
