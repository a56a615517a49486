using System;
using System.Diagnostics;
using System.Globalization;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
    /// <summary>
    /// The command group JSON converter implementation.
    /// </summary>
    internal sealed class DirectCommandGroupJsonConverter : SlowDirectJsonConverter<CommandGroup, DirectCommandGroupJsonConverter>
    {
        /// <summary>
        /// Gets a slow instance implementing a json converter for a command group.
        /// </summary>
        public static Slow<DirectCommandGroupJsonConverter> SlowAdvancedConverter { get; }
            = new Slow<DirectCommandGroupJsonConverter>(CreateAdvancedConverter);

        /// <summary>
        /// Gets an instance implementing a json converter for a command group.
        /// </summary>
        public static DirectCommandGroupJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        /// <summary>
        /// The domain property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        /// <summary>
        /// The result property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResult = "result";

        /// <summary>
        /// The commands property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCommands = "commands";

        /// <summary>
        /// The commands converter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CommandCollectionJsonConverter _commandCollectionConverter;

        /// <summary>
        /// The change state property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameChangeState = "changeState";

        /// <summary>
        /// The flags property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameFlags = "flags";

        /// <summary>
        /// The command converter arrives as a lazy holder, so the command converter need not be
        /// built before the first group that has commands is written or read.
        /// </summary>
        private DirectCommandGroupJsonConverter(ISlow<DirectJsonConverter<Command>> slowCommandConverter)
            : base(JsonType.Object)
        {
            // A null holder is rejected here, at construction, rather than at the first group that
            // carries commands.
            _commandCollectionConverter = new CommandCollectionJsonConverter(slowCommandConverter ?? throw new ArgumentNullException(nameof(slowCommandConverter)));
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectCommandGroupJsonConverter"/> type.
        /// </summary>
        public DirectCommandGroupJsonConverter()
            : this(DirectCommandJsonConverter.SlowConverter)
        {
        }

        /// <summary>
        /// Gets a hash set containing all property names for json serialization and deserialization.
        /// </summary>
        protected override HashSet<string> PropertyNames => new HashSet<string>()
        {
            PropertyNameChangeState,
            PropertyNameFlags,
            PropertyNameDomain,
            PropertyNameResult
        };

        /// <summary>
        /// Gets an existing value if a entity value type is passed to serialization or deserialization.
        /// </summary>
        protected override CommandGroup ExistingValue => new CommandGroup();

        /// <summary>
        /// Creates an advanced instance of the converter.
        /// </summary>
        /// <returns>An advanced instance of the converter.</returns>
        private static DirectCommandGroupJsonConverter CreateAdvancedConverter()
        {
            // The advanced group converter pairs with the advanced command converter, so advanced
            // settings reach each command in the group.
            return new DirectCommandGroupJsonConverter(DirectCommandJsonConverter.SlowAdvancedConverter);
        }

        /// <summary>
        /// Gets command group that is a collection itself.
        /// </summary>
        /// <param name="commandGroup">The command group to get value for.</param>
        /// <returns>The results.</returns>
        private static CommandGroup GetCommands(CommandGroup commandGroup)
        {
            // A command group is itself the command collection, so the group is handed straight to
            // the collection converter.
            return commandGroup;
        }

        /// <summary>
        /// Sets the commands of a command group.
        /// </summary>
        /// <param name="commandGroup">The command group to assign the results to.</param>
        /// <param name="commands">The commands of the results.</param>
        private static void SetCommands(CommandGroup commandGroup, IEnumerable<Command> commands)
        {
            // Commands are appended, not substituted, so any commands already in the group are
            // kept ahead of those read.
            commandGroup.AddRange(commands);
        }

        /// <summary>
        /// Serializes a value.
        /// </summary>
        /// <param name="writer">The json writer instance.</param>
        /// <param name="value">The value to serialize.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        protected override void Serialize(JsonWriter writer, CommandGroup value, JsonSerializer serializer)
        {
            // Both arguments are checked before anything is written, so a bad call leaves no
            // partial object in the output.
            writer.ThrowIfNull(nameof(writer));
            value.ThrowIfNull(nameof(value));

            // Domain and result are always written, even when the group holds no commands.
            writer.Write(PropertyNameDomain, value.Domain);
            writer.Write(PropertyNameResult, value.Result);
            // The commands array is left out for an empty group, so reading such output back
            // yields a group with zero commands.
            if (value.Count > 0)
            {
                writer.WritePropertyName(PropertyNameCommands);
                _commandCollectionConverter.WriteJsonGeneric(writer, GetCommands(value), serializer);
            }

            // The cast assumes the group's mapper also implements ICommandGroupMapper; any other
            // mapper makes serialization throw.
            var mapper = (ICommandGroupMapper)value.Mapper;
            // Change state and flags are written as plain integers; the readers cast the same
            // integers back to their enums.
            writer.Write(PropertyNameChangeState, Convert.ToInt32(mapper.ChangeState, CultureInfo.InvariantCulture));
            writer.Write(PropertyNameFlags, Convert.ToInt32(mapper.Flags, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Deserializes an array or a collection value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="reader">The json reader instance providing read access.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        /// <returns><c>true</c> if the property was desrialied to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeArray(ref CommandGroup existingValue, string propertyName, JsonReader reader, JsonSerializer serializer)
        {
            existingValue.ThrowIfNull(nameof(existingValue));

            // Only the commands array is taken here; any other array is declined with false.
            if (propertyName == PropertyNameCommands)
            {
                SetCommands(existingValue, _commandCollectionConverter.ReadJsonGeneric(reader, serializer));
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Deserializes a number.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The convertible value to be converted to a defined target type.</param>
        /// <param name="validator">A validator for validating attributes or throwing appropriate exceptions.</param>
        /// <returns><c>true</c> if the property was desrialied to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeNumber(ref CommandGroup existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameResult:
                    // Result is read as unsigned, so a negative number in the input makes the
                    // conversion throw instead of wrapping.
                    existingValue.Result = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameChangeState:
                    // The integer is cast to the enum without a range check, so a number with no
                    // named member is stored as it is.
                    existingValue.Mapper.ChangeState = (MapperChangeState)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameFlags:
                    existingValue.Mapper.Flags = (CommandGroupFlags)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deserializes a string value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The string value to be processed.</param>
        /// <returns><c>true</c> if the property was desrialied to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeString(ref CommandGroup existingValue, string propertyName, string value)
        {
            existingValue.ThrowIfNull(nameof(existingValue));

            // Only the domain arrives as a string; any other string property is declined with
            // false.
            if (propertyName == PropertyNameDomain)
            {
                existingValue.Domain = value;
            }
            else return false;

            return true;
        }

        /// <summary>
        /// The command collection JSON converter implementation.
        /// </summary>
        private sealed class CommandCollectionJsonConverter : DirectCollectionJsonConverter<Command>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CommandCollectionJsonConverter"/> type.
            /// </summary>
            /// <param name="slowConverter">A lazy instance implementing the desired JSON converter type.</param>
            public CommandCollectionJsonConverter(ISlow<DirectJsonConverter<Command>> slowConverter)
                : base(slowConverter)
            {
            }
        }
    }
}
