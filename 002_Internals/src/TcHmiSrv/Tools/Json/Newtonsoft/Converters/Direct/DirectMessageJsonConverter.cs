/*
 * Converts a Message by reusing the localizable base for name, domain, parameters and severity and
 * adding a timeRaised timestamp. Writing appends timeRaised after the base properties. Reading a
 * string tries the base name/domain handling first, then date parsing routed to
 * DeserializeDateTime. The default instance uses the standard value converter for parameters and
 * the advanced instance uses the advanced one; both are otherwise identical.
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
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    #endregion

    internal class DirectMessageJsonConverter : DirectLocalizableJsonConverter<Message, DirectMessageJsonConverter>
    {
        #region Constants

        private const String PropertyNameTimeRaised = "timeRaised";

        #endregion

        #region Constructors

        private DirectMessageJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter)
            : base(slowValueConverter)
        {
        }

        /// <summary>
        /// The parameterless constructor uses the standard value converter.
        /// </summary>
        public DirectMessageJsonConverter()
            : this(DirectValueJsonConverter.SlowConverter)
        {
        }

        #endregion

        #region Properties

        protected sealed override HashSet<String> PropertyNames
        {
            get
            {
                // A new set on each access, made from the base names (name, domain, severity) plus
                // timeRaised.
                return new HashSet<String>(base.PropertyNames.Concat(new[] { PropertyNameTimeRaised }));
            }
        }

        protected sealed override Message ExistingValue
        {
            get { return new Message(); }
        }

        #endregion

        #region Static members

        public static Slow<DirectMessageJsonConverter> SlowAdvancedConverter { get; } = new Slow<DirectMessageJsonConverter>(CreateAdvancedConverter);

        /// <summary>
        /// Built eagerly during static initialization, separate from the instance produced by
        /// SlowAdvancedConverter.
        /// </summary>
        public static DirectMessageJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        private static DirectMessageJsonConverter CreateAdvancedConverter()
        {
            return new DirectMessageJsonConverter(DirectValueJsonConverter.SlowAdvancedConverter);
        }

        #endregion

        #region Methods

        protected sealed override void SetDomain(Message localizable, String domain)
        {
            if (localizable == null)
            {
                throw new ArgumentNullException(nameof(localizable));
            }

            localizable.Domain = domain;
        }

        protected sealed override void SetSeverity(Message localizable, Severity severity)
        {
            if (localizable == null)
            {
                throw new ArgumentNullException(nameof(localizable));
            }

            localizable.Severity = severity;
        }

        protected sealed override void Serialize(JsonWriter writer, Message value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The base writes the shared properties first, so timeRaised is always the last
            // property of the object.
            base.Serialize(writer, value, serializer);

            // Property 'timeRaised'
            writer.Write(PropertyNameTimeRaised, (DateTime)value.TimeRaised);
        }

        /// <summary>
        /// Short-circuits: name and domain never reach date parsing. Example: a parsable date under
        /// timeRaised sets TimeRaised, while an unparsable string or any other name returns false.
        /// </summary>
        protected sealed override Boolean DeserializeString(ref Message existingValue, String propertyName, String value)
        {
            return
                base.DeserializeString(ref existingValue, propertyName, value) ||
                (TryParseDateTime(value, out var time) && DeserializeDateTime(ref existingValue, propertyName, time));
        }

        protected sealed override Boolean DeserializeDateTime(ref Message existingValue, String propertyName, DateTime value)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameTimeRaised:
                    // The explicit cast mirrors the (DateTime) cast used when writing.
                    existingValue.TimeRaised = (Timestamp)value;
                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion
    }
}
