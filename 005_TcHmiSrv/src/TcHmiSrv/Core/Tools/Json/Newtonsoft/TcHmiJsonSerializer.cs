using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft
{
    /// <summary>
    /// Serializes and deserializes objects into and from JSON using Newtonsoft's JSON.NET library.
    /// </summary>
    public class TcHmiJsonSerializer : global::Newtonsoft.Json.JsonSerializer
    {
        #region Public Fields

        /// <summary>
        /// Specifies the default char capacity of a <see cref="StringBuilder"/> that is used for writing JSON.
        /// </summary>
        public const int DefaultCapacity = 256;

        #endregion Public Fields

        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_baseType = typeof(global::Newtonsoft.Json.JsonSerializer);

        /// <summary>
        /// Resolved by reflection once per type load; if the JSON.NET base type lacks this method,
        /// the type initializer throws and the serializer cannot be used at all.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly MethodInfo s_applySerializerSettings = s_baseType.GetMethod("ApplySerializerSettings", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
            ?? throw new MissingMethodException(s_baseType.FullName, "ApplySerializerSettings");

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string MethodNameApplySerializerSettings = "ApplySerializerSettings";

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets the default JSON serializer settings, which specifies <see cref="global::Newtonsoft.Json.DateTimeZoneHandling.Utc"/>
        /// and <see cref="global::Newtonsoft.Json.DefaultValueHandling.Include"/>.
        /// </summary>
        public static global::Newtonsoft.Json.JsonSerializerSettings DefaultSettings
            => new global::Newtonsoft.Json.JsonSerializerSettings()
            {
                DateTimeZoneHandling = global::Newtonsoft.Json.DateTimeZoneHandling.Utc,
                DefaultValueHandling = global::Newtonsoft.Json.DefaultValueHandling.Include,
            };

        /// <summary>
        /// Gets the default JSON converters, which specifies the default <see cref="ValueJsonConverter"/> without advanced conversion.
        /// </summary>
        public static global::Newtonsoft.Json.JsonConverterCollection DefaultJsonConverters
        {
            get
            {
                global::Newtonsoft.Json.JsonConverterCollection converters = new global::Newtonsoft.Json.JsonConverterCollection();
                converters.Add(AlarmJsonConverter.DefaultConverter);
                converters.Add(CommandGroupJsonConverter.DefaultConverter);
                converters.Add(CommandJsonConverter.DefaultConverter);
                converters.Add(ContextJsonConverter.DefaultConverter);
                converters.Add(EventJsonConverter.DefaultConverter);
                converters.Add(MessageJsonConverter.DefaultConverter);
                converters.Add(SessionJsonConverter.DefaultConverter);
                converters.Add(ValueJsonConverter.DefaultConverter);
                return converters;
            }
        }

        /// <summary>
        /// Gets the default advanced JSON converters, which specifies the default <see cref="ValueJsonConverter"/> with advanced conversion.
        /// </summary>
        [Obsolete("TcHmiJsonSerializer.DefaultAdvancedJsonConverters is obsolete. Use TcHmiJsonSerializer.AdvancedJsonConverters instead.")]
        public static global::Newtonsoft.Json.JsonConverterCollection DefaultAdvancedJsonConverters
        {
            get
            {
                global::Newtonsoft.Json.JsonConverterCollection converters = new global::Newtonsoft.Json.JsonConverterCollection();
                converters.Add(AlarmJsonConverter.AdvancedConverter);
                converters.Add(CommandGroupJsonConverter.AdvancedConverter);
                converters.Add(CommandJsonConverter.AdvancedConverter);
                // The Context and Session converters stay at their default form even in the
                // advanced set.
                converters.Add(ContextJsonConverter.DefaultConverter);
                converters.Add(EventJsonConverter.AdvancedConverter);
                converters.Add(MessageJsonConverter.AdvancedConverter);
                converters.Add(SessionJsonConverter.DefaultConverter);
                converters.Add(ValueJsonConverter.AdvancedConverter);
                return converters;
            }
        }

        /// <summary>
        /// Gets the advanced JSON converters, which specifies the default <see cref="ValueJsonConverter"/> with advanced conversion.
        /// </summary>
        public static global::Newtonsoft.Json.JsonConverterCollection AdvancedJsonConverters
        {
            get
            {
                global::Newtonsoft.Json.JsonConverterCollection converters = new global::Newtonsoft.Json.JsonConverterCollection();
                converters.Add(AlarmJsonConverter.AdvancedConverter);
                converters.Add(CommandGroupJsonConverter.AdvancedConverter);
                converters.Add(CommandJsonConverter.AdvancedConverter);
                converters.Add(ContextJsonConverter.DefaultConverter);
                converters.Add(EventJsonConverter.AdvancedConverter);
                converters.Add(MessageJsonConverter.AdvancedConverter);
                converters.Add(SessionJsonConverter.DefaultConverter);
                converters.Add(ValueJsonConverter.AdvancedConverter);
                return converters;
            }
        }

        /// <summary>
        /// Gets the default JSON serializer settings with <see cref="DefaultJsonConverters"/> set.
        /// </summary>
        public static global::Newtonsoft.Json.JsonSerializerSettings DefaultSettingsWithDefaultConverters
        {
            get
            {
                global::Newtonsoft.Json.JsonSerializerSettings settings = DefaultSettings;
                settings.Converters = DefaultJsonConverters;
                return settings;
            }
        }

        /// <summary>
        /// Gets the default JSON serializer settings with <see cref="AdvancedJsonConverters"/> set.
        /// </summary>
        public static global::Newtonsoft.Json.JsonSerializerSettings DefaultSettingsWithAdvancedConverters
        {
            get
            {
                global::Newtonsoft.Json.JsonSerializerSettings settings = DefaultSettings;
                settings.Converters = AdvancedJsonConverters;
                return settings;
            }
        }

        /// <summary>
        /// Gets or sets how <see cref="TimeSpan"/> objects are serialized/deserialized.
        /// </summary>
        public virtual DurationFormatHandling DurationFormatHandling { get; set; }

        /// <summary>
        /// Gets or sets how <see cref="TimeSpan"/> objects are deserialized.
        /// </summary>
        public virtual DurationParseHandling DurationParseHandling { get; set; } = DurationParseHandling.TimeSpan;

        /// <summary>
        /// Gets or sets the string formatting which will be used when serializing/deserializing a <see cref="TimeSpan"/> object.
        /// </summary>
        public virtual string DurationFormatString { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets how <see cref="long"/> and <see cref="ulong"/> values are parsed.
        /// </summary>
        public virtual Int64ParseHandling Int64ParseHandling { get; set; } = Int64ParseHandling.NumericString;

        #endregion Public Properties

        #region Private Static Methods

        /// <summary>
        /// Chooses the advanced or default converter set; both come with UTC date handling and
        /// default values included.
        /// </summary>
        private static global::Newtonsoft.Json.JsonSerializerSettings CreateSettings(bool enableAdvancedConversions)
            => enableAdvancedConversions ? DefaultSettingsWithAdvancedConverters : DefaultSettingsWithDefaultConverters;

        private static global::Newtonsoft.Json.JsonSerializerSettings CreateSettings(bool format, bool enableAdvancedConversions)
        {
            global::Newtonsoft.Json.JsonSerializerSettings settings = CreateSettings(enableAdvancedConversions);
            // When format is false, default gives Formatting.None, which means compact output.
            settings.Formatting = format ? global::Newtonsoft.Json.Formatting.Indented : default;
            return settings;
        }

        /// <summary>
        /// CreateDefault also picks up JSON.NET's global default settings, while Create does not.
        /// </summary>
        private static global::Newtonsoft.Json.JsonSerializer CreateSerializer(global::Newtonsoft.Json.JsonSerializerSettings settings, bool createDefault)
        {
            if (!createDefault)
                return global::Newtonsoft.Json.JsonSerializer.Create(settings);

            return global::Newtonsoft.Json.JsonSerializer.CreateDefault(settings);
        }

        /// <summary>
        /// Copies the settings onto an existing serializer through JSON.NET's non-public
        /// ApplySerializerSettings, because a subclass instance cannot be built by JSON.NET's own
        /// factory methods.
        /// </summary>
        private static T ApplySerializerSettings<T>(T serializer, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            where T : global::Newtonsoft.Json.JsonSerializer
        {
            if (serializer == null)
                throw new ArgumentNullException(nameof(serializer));

            if (settings != null)
            {
                // Static method, so it is invoked with a null target; the serializer and the
                // settings are passed as arguments.
                object? result = s_applySerializerSettings.Invoke(default, new object[] { serializer, settings });

                // The reflected method is expected to return void; a return value would mean a
                // different signature than the one relied on.
                if (result != null)
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Method '{0}' of type '{1}' must not return a value.", s_applySerializerSettings, s_baseType));
            }

            return serializer;
        }

        /// <summary>
        /// Fails early if the converter cannot handle T or lacks the read or write direction the
        /// caller needs.
        /// </summary>
        private static void ValidateConverter<T>(global::Newtonsoft.Json.JsonConverter<T> converter, bool mustRead, bool mustWrite)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(converter, nameof(converter));

            if (!converter.CanConvert(typeof(T)))
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The specified JSON converter cannot convert an instance of type '{0}'.", typeof(T)), nameof(converter));

            if (mustRead && !converter.CanRead)
                throw new ArgumentException("The specified JSON converter cannot read JSON.", nameof(converter));

            if (mustWrite && !converter.CanWrite)
                throw new ArgumentException("The specified JSON converter cannot write JSON.", nameof(converter));
        }

        #endregion Private Static Methods

        #region Public Static Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiJsonSerializer"/> class using the specified serializer settings.
        /// </summary>
        /// <param name="settings">
        /// The serializer settings. Pass <c>null</c> if you don't want the serializer to use any settings.
        /// Note that this will cause the serializer to use the JSON.NET defaults.
        /// </param>
        /// <returns>A new instance of the <see cref="TcHmiJsonSerializer"/> class.</returns>
        public static TcHmiJsonSerializer Create(global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => ApplySerializerSettings(Create(), settings);

        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiJsonSerializer"/> class without using any settings.
        /// </summary>
        /// <returns>A new instance of the <see cref="TcHmiJsonSerializer"/> class.</returns>
        public static TcHmiJsonSerializer Create()
            => new TcHmiJsonSerializer();

        /// <summary>
        /// Initializes a new default instance of the <see cref="TcHmiJsonSerializer"/> class using the specified serializer settings.
        /// </summary>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>A new instance of the <see cref="TcHmiJsonSerializer"/> class.</returns>
        public static TcHmiJsonSerializer CreateDefault(global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => ApplySerializerSettings(CreateDefault(), settings);

        /// <summary>
        /// Initializes a new default instance of the <see cref="TcHmiJsonSerializer"/> class using <see cref="DefaultSettings"/>.
        /// </summary>
        /// <returns>A new instance of the <see cref="TcHmiJsonSerializer"/> class.</returns>
        public static TcHmiJsonSerializer CreateDefault()
            => Create(DefaultSettings);

        /// <summary>
        /// Serializes the specified <see cref="object"/> and writes the JSON structure
        /// using the specified <see cref="global::Newtonsoft.Json.JsonWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="global::Newtonsoft.Json.JsonWriter"/> used to write the JSON structure.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="type">The <see cref="Type"/> of the <see cref="object"/> to serialize. If <c>null</c>, the type of the <see cref="object"/> will automatically be determined.</param>
        /// <param name="settings">The serializer settings.</param>
        public static void Serialize(global::Newtonsoft.Json.JsonWriter writer, object value, Type? type, global::Newtonsoft.Json.JsonSerializerSettings? settings)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(writer, nameof(writer));
            // A null value is rejected instead of being written as JSON null.
            ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

            TcHmiJsonSerializer serializer = Create(settings);
            serializer.Serialize(writer, value, type);
        }

        /// <summary>
        /// Serializes the specified <see cref="object"/> and writes the JSON structure
        /// using the specified <see cref="global::Newtonsoft.Json.JsonWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="global::Newtonsoft.Json.JsonWriter"/> used to write the JSON structure.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="settings">The serializer settings.</param>
        public static void Serialize(global::Newtonsoft.Json.JsonWriter writer, object value, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => Serialize(writer, value, null, settings);

        /// <summary>
        /// Serializes the specified <see cref="object"/> and writes the JSON structure
        /// using the specified <see cref="global::Newtonsoft.Json.JsonWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="global::Newtonsoft.Json.JsonWriter"/> used to write the JSON structure.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="format"><c>true</c> to format the serialized JSON; otherwise, <c>false</c>.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        public static void Serialize(global::Newtonsoft.Json.JsonWriter writer, object value, bool format, bool enableAdvancedConversions)
            => Serialize(writer, value, CreateSettings(format, enableAdvancedConversions));

        /// <summary>
        /// Serializes the specified <see cref="object"/> and writes the JSON structure
        /// using the specified <see cref="global::Newtonsoft.Json.JsonWriter"/> and default conversion settings.
        /// </summary>
        /// <param name="writer">The <see cref="global::Newtonsoft.Json.JsonWriter"/> used to write the JSON structure.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="format"><c>true</c> to format the serialized JSON; otherwise, <c>false</c>.</param>
        public static void Serialize(global::Newtonsoft.Json.JsonWriter writer, object value, bool format)
            => Serialize(writer, value, format, false);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the specified
        /// char capacity of a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="capacity">The initial char capacity of the <see cref="StringBuilder"/> that is used for writing JSON.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="type">The <see cref="Type"/> of the <see cref="object"/> to serialize.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(int capacity, object value, Type? type, global::Newtonsoft.Json.JsonSerializerSettings? settings)
        {
            StringBuilder sb = new StringBuilder(capacity);

            // Both writers are disposed before ToString, so all buffered output is flushed into
            // the builder first.
            using (StringWriter sw = new StringWriter(sb))
            using (global::Newtonsoft.Json.JsonWriter jw = new global::Newtonsoft.Json.JsonTextWriter(sw))
                Serialize(jw, value, type, settings);

            return sb.ToString();
        }

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the specified
        /// char capacity of a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="capacity">The initial char capacity of the <see cref="StringBuilder"/> that is used for writing JSON.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(int capacity, object value, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => Serialize(capacity, value, null, settings);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="type">The <see cref="Type"/> of the <see cref="object"/> to serialize.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(object value, Type? type, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => Serialize(DefaultCapacity, value, type, settings);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(object value, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            => Serialize(DefaultCapacity, value, null, settings);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="format"><c>true</c> to format the serialized JSON; otherwise, <c>false</c>.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(object value, bool format, bool enableAdvancedConversions)
            => Serialize(value, CreateSettings(format, enableAdvancedConversions));

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/> and default conversion settings.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="format"><c>true</c> to format the serialized JSON; otherwise, <c>false</c>.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(object value, bool format)
            => Serialize(value, format, false);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/> and default conversion settings.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize(object value)
            => Serialize(value, false);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the specified
        /// char capacity of a <see cref="StringBuilder"/> using a specific
        /// JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the <see cref="object"/> to serialize.</typeparam>
        /// <param name="capacity">The initial char capacity of the <see cref="StringBuilder"/> that is used for writing JSON.</param>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="serializer">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize<T>(int capacity, global::Newtonsoft.Json.JsonConverter<T> converter, T value, global::Newtonsoft.Json.JsonSerializer? serializer)
        {
            StringBuilder sb = new StringBuilder(capacity);
            // Checked after the builder is allocated but before any writer opens, so a converter
            // that cannot write throws without writing output.
            ValidateConverter(converter, false, true);

            using (StringWriter sw = new StringWriter(sb))
            using (global::Newtonsoft.Json.JsonTextWriter jw = new global::Newtonsoft.Json.JsonTextWriter(sw))
            {
                // The converter writes to this writer directly, so the serializer's formatting
                // settings must be copied onto it by hand; without the serializer, writer defaults
                // apply.
                if (serializer != null)
                {
                    jw.Culture = serializer.Culture;
                    jw.FloatFormatHandling = serializer.FloatFormatHandling;
                    jw.StringEscapeHandling = serializer.StringEscapeHandling;
                    jw.DateTimeZoneHandling = serializer.DateTimeZoneHandling;
                    jw.DateFormatHandling = serializer.DateFormatHandling;
                    jw.DateFormatString = serializer.DateFormatString;
                    jw.Formatting = serializer.Formatting;
                }

                converter.WriteJson(jw, value, serializer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/> using a specific
        /// JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the <see cref="object"/> to serialize.</typeparam>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="serializer">The serializer settings.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize<T>(global::Newtonsoft.Json.JsonConverter<T> converter, T value, global::Newtonsoft.Json.JsonSerializer? serializer)
            => Serialize<T>(DefaultCapacity, converter, value, serializer);

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/> using a specific
        /// JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the <see cref="object"/> to serialize.</typeparam>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <param name="format"><c>true</c> to format the serialized JSON; otherwise, <c>false</c>.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize<T>(global::Newtonsoft.Json.JsonConverter<T> converter, T value, bool format)
        {
            global::Newtonsoft.Json.JsonSerializerSettings settings = DefaultSettings;
            settings.Formatting = format ? global::Newtonsoft.Json.Formatting.Indented : default;

            // CreateDefault means global JSON.NET default settings are also merged in.
            return Serialize(converter, value, CreateSerializer(settings, true));
        }

        /// <summary>
        /// Serializes the specified <see cref="object"/> using the default
        /// char capacity of a <see cref="StringBuilder"/> using a specific
        /// JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the <see cref="object"/> to serialize.</typeparam>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="object"/> to serialize.</param>
        /// <returns>
        /// A <see cref="string"/> of the JSON representation of <paramref name="value"/>.
        /// </returns>
        public static string Serialize<T>(global::Newtonsoft.Json.JsonConverter<T> converter, T value)
            => Serialize<T>(converter, value, false);

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/>
        /// into an instance of the specified type.
        /// </summary>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(global::Newtonsoft.Json.JsonReader reader, Type type, global::Newtonsoft.Json.JsonSerializerSettings? settings)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(reader, nameof(reader));
            ArgumentNullExceptionExtensions.ThrowIfNull(type, nameof(type));

            // Plain JSON.NET serializer rather than TcHmiJsonSerializer, and null settings give
            // bare JSON.NET defaults.
            global::Newtonsoft.Json.JsonSerializer serializer = global::Newtonsoft.Json.JsonSerializer.Create(settings);
            // Rejects trailing content after the first JSON value, so "1 2" fails instead of
            // returning 1.
            serializer.CheckAdditionalContent = true;
            return serializer.Deserialize(reader, type);
        }

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/>
        /// into an instance of the specified type.
        /// </summary>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(global::Newtonsoft.Json.JsonReader reader, Type type, bool enableAdvancedConversions)
            => Deserialize(reader, type, CreateSettings(enableAdvancedConversions));

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/>
        /// into an instance of the specified type.
        /// </summary>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(global::Newtonsoft.Json.JsonReader reader, Type type)
            => Deserialize(reader, type, false);

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type.
        /// </summary>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(string value, Type type, global::Newtonsoft.Json.JsonSerializerSettings? settings)
        {
            // An empty string throws here rather than deserializing to null.
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(value, nameof(value));

            using (StringReader sr = new StringReader(value))
            using (global::Newtonsoft.Json.JsonReader jr = new global::Newtonsoft.Json.JsonTextReader(sr))
                return Deserialize(jr, type, settings);
        }

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type.
        /// </summary>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(string value, Type type, bool enableAdvancedConversions)
            => Deserialize(value, type, CreateSettings(enableAdvancedConversions));

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type.
        /// </summary>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="type">The <see cref="Type"/> of object being deserialized.</param>
        /// <returns>The instance of <paramref name="type"/> being deserialized.</returns>
        public static object? Deserialize(string value, Type type)
            => Deserialize(value, type, false);

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/>
        /// into an instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(global::Newtonsoft.Json.JsonReader reader, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            where T : notnull
            => (T)Deserialize(reader, typeof(T), settings)!;

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/>
        /// into an instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(global::Newtonsoft.Json.JsonReader reader, bool enableAdvancedConversions)
            where T : notnull
            => Deserialize<T>(reader, CreateSettings(enableAdvancedConversions));

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="global::Newtonsoft.Json.JsonReader"/> using
        /// default conversion settings into an instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="reader">The <see cref="global::Newtonsoft.Json.JsonReader"/> containing the object.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(global::Newtonsoft.Json.JsonReader reader)
            where T : notnull
            => Deserialize<T>(reader, false);

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="settings">The serializer settings.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(string value, global::Newtonsoft.Json.JsonSerializerSettings? settings)
            where T : notnull
            => (T)Deserialize(value, typeof(T), settings)!;

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="enableAdvancedConversions">
        /// <c>true</c> to provide greater flexibility when converting values from/to their actual types; otherwise, <c>false</c>.
        /// </param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(string value, bool enableAdvancedConversions)
            where T : notnull
            => Deserialize<T>(value, CreateSettings(enableAdvancedConversions));

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> using default conversion settings
        /// into an instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(string value)
            where T : notnull
            => Deserialize<T>(value, false);

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type using a specific JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <param name="serializer">The serializer settings.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(global::Newtonsoft.Json.JsonConverter<T> converter, string value, global::Newtonsoft.Json.JsonSerializer? serializer)
            where T : notnull
        {
            ValidateConverter(converter, true, false);
            // Checked after the converter, so a converter that cannot read is reported first, even
            // when the string is also empty.
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(value, nameof(value));

            using (StringReader sr = new StringReader(value))
            using (global::Newtonsoft.Json.JsonTextReader jr = new global::Newtonsoft.Json.JsonTextReader(sr))
            {
                jr.Read();
                return converter.ReadJson(jr, typeof(T), default!, false, serializer);
            }
        }

        /// <summary>
        /// Deserializes the JSON structure contained by the specified <see cref="string"/> into an instance
        /// of the specified type with default conversion settings using a specific JSON converter to do so.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="converter">The specific JSON converter to use.</param>
        /// <param name="value">The <see cref="string"/> containing the object.</param>
        /// <returns>The instance of <typeparamref name="T"/> being deserialized.</returns>
        public static T Deserialize<T>(global::Newtonsoft.Json.JsonConverter<T> converter, string value)
            where T : notnull
            => Deserialize(converter, value, CreateSerializer(DefaultSettings, true));

        #endregion Public Static Methods
    }
}
