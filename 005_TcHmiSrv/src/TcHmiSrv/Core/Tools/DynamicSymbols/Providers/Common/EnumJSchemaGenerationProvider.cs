/*
 * Turns an enum type into an integer schema. The schema lists every value of the enum, uses the
 * first value as the default when asked to, and adds an "options" extension that pairs each name
 * with its value. A provider either serves one fixed enum type or, when built with a null type,
 * any enum. The non-generic subclass offers both forms, and its parameterless constructor is the
 * any-enum case.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal class EnumJSchemaGenerationProvider<TProvider> : TypeJSchemaGenerationProvider<TProvider> where TProvider : new()
    {
        /// <summary>
        /// When null, the provider accepts every enum; otherwise it accepts only this type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type _enumType;

        /// <summary>
        /// When true, the first value returned by Enum.GetValues becomes the schema default.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean _hasDefault;


        #region Constructors

        /// <summary>
        /// A null enumType is allowed and means "any enum". A non-null type that is not an enum
        /// throws ArgumentException right away.
        /// </summary>
        protected EnumJSchemaGenerationProvider(Type enumType, Boolean hasDefault = true) : base(true)
        {
            _enumType = enumType;
            if (null != _enumType && false == _enumType.IsEnum)
            {
                throw new ArgumentException(
                    String.Format(CultureInfo.CurrentCulture, "Type '{0}' is not supported because it must represent an enumeration.", enumType));
            }
            _hasDefault = hasDefault;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Builds the schema from objectType rather than _enumType. For enum {A = 1, B = 2} with a
        /// default, this gives enum [1, 2], default 1, and options [{label "A", value 1}, {label
        /// "B", value 2}]. An enum with no members gives empty lists and no default.
        /// </summary>
        protected sealed override JSchema GenerateSchema(Type objectType, JSchemaGenerator generator)
        {
            var result = new JSchema
            {
                Type = JSchemaType.Integer
            };
            // A local copy is used so that only the first loop pass sets the default, while the
            // field stays unchanged for later calls.
            var defaultSet = _hasDefault;
            var enumValues = result.Enum;
            var extensionData = new JArray();
            foreach (var value in Enum.GetValues(objectType))
            {
                var jToken = JToken.FromObject(value);
                if (defaultSet)
                {
                    result.Default = jToken;
                    defaultSet = false;
                }
                enumValues.Add(jToken);
                extensionData.Add(new JObject
                {
                    { "label", Enum.GetName(objectType, value) },
                    { "value", jToken },
                });
            }
            result.ExtensionData.Add("options", extensionData);
            return result;
        }

        /// <summary>
        /// A bound provider matches its type exactly, with no subtypes or other enums. An unbound
        /// one matches any enum.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "Method by design shared. Type of argument really depends on linked generator implementation.")]
        public sealed override Boolean CanGenerateSchema(Type objectType)
        {
            if (null != _enumType)
            {
                return objectType == _enumType;
            }
            return objectType.IsEnum;
        }

        #endregion
    }

    /// <summary>
    /// Concrete provider that can be configured at run time. Because it names itself as TProvider,
    /// its GenerationProvider instance comes from the parameterless constructor.
    /// </summary>
    internal class EnumJSchemaGenerationProvider : EnumJSchemaGenerationProvider<EnumJSchemaGenerationProvider>
    {
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "Member virtuals called required by design.")]
        public EnumJSchemaGenerationProvider(Type enumType, Boolean hasDefault) : base(enumType, hasDefault)
        {
        }

        /// <summary>
        /// Passing null makes this the catch-all enum provider, with the default hasDefault of
        /// true.
        /// </summary>
        public EnumJSchemaGenerationProvider() : base(null)
        {
        }
    }
}
