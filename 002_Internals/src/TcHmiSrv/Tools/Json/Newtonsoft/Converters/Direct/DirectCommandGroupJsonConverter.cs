/*
 * Converts CommandGroup objects to and from a JSON object with domain, result and an optional
 * commands array. The commands pass through a nested collection converter built once around a
 * per-command converter, so each element is handled by the default or the advanced Command
 * converter. Serialize writes domain and result and adds commands only when the group has entries.
 * Reading sends the "commands" array through the collection converter and appends its items to the
 * group. It also takes "result" as a uint and "domain" as a string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TcHmiSrv.Tools.Internals.Json;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Converters;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Converters.Collections;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Extensions;
using TcHmiSrv.Tools.Internals.Synchronization;

namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    [RequiredBaseType( typeof( CommandGroup ) )]
    internal class DirectCommandGroupJsonConverter : SlowDirectJsonConverter<CommandGroup, DirectCommandGroupJsonConverter>
    {
        #region Fields
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameDomain = "domain";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameResult = "result";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameCommands = "commands";

        /// <summary>
        /// Built once in the constructor and reused for every read and write of the commands array.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly CommandCollectionJsonConverter _commandCollectionConverter;
        #endregion

        #region Constructors
        private DirectCommandGroupJsonConverter( ISlow<DirectJsonConverter<Command>> slowCommandConverter )
            : base( JsonType.Object )
        {
            // Checked here because the collection converter would otherwise be built around a null
            // wrapper.
            if( slowCommandConverter == null ) { throw new ArgumentNullException( nameof( slowCommandConverter ) ); }

            _commandCollectionConverter = new CommandCollectionJsonConverter( slowCommandConverter );
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public DirectCommandGroupJsonConverter()
            : this( DirectCommandJsonConverter.SlowConverter )
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lists only domain and result; the commands key is not part of this set.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override HashSet<string> PropertyNames => new()
        {
            PropertyNameDomain,
            PropertyNameResult
        };

        /// <summary>
        /// Returns a new empty group on every read, so commands appended by SetCommands start from
        /// zero.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override CommandGroup ExistingValue => new();

        /// <summary>
        /// Passes the factory to Slow, while AdvancedConverter calls it eagerly during static
        /// initialization, so each holds its own instance.
        /// </summary>
        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static Slow<DirectCommandGroupJsonConverter> SlowAdvancedConverter { get; } = new Slow<DirectCommandGroupJsonConverter>( CreateAdvancedConverter );

        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static DirectCommandGroupJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();
        #endregion

        #region Methods
        /// <summary>
        /// Builds the group converter on the advanced command converter, so every element in the
        /// array uses advanced command handling.
        /// </summary>
        private static DirectCommandGroupJsonConverter CreateAdvancedConverter() => new( DirectCommandJsonConverter.SlowAdvancedConverter );

        /// <summary>
        /// The group itself is the command sequence and is returned as it is, without a copy.
        /// </summary>
        private static IEnumerable<Command> GetCommands( CommandGroup commandGroup ) => commandGroup;
        /// <summary>
        /// Appends items in sequence order without clearing, so entries already in the group stay.
        /// The sequence must be non-null for the foreach to run.
        /// </summary>
        private static void SetCommands( CommandGroup commandGroup, IEnumerable<Command> commands )
        {
            foreach( var command in commands )
            {
                commandGroup.Add( command );
            }
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override void Serialize( JsonWriter writer, CommandGroup value, JsonSerializer serializer )
        {
            if( writer == null ) { throw new ArgumentNullException( nameof( writer ) ); }
            if( value == null ) { throw new ArgumentNullException( nameof( value ) ); }

            writer.Write( PropertyNameDomain, value.Domain );
            writer.Write( PropertyNameResult, value.Result );
            // An empty group writes no commands key at all. For example, a group with zero
            // commands gives only domain and result, and reading that back leaves the new group
            // empty.
            if( value.Count > 0 )
            {
                writer.WritePropertyName( PropertyNameCommands );
                _commandCollectionConverter.WriteJsonGeneric( writer, GetCommands( value ), serializer );
            }
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeArray( ref CommandGroup existingValue, string propertyName, JsonReader reader, JsonSerializer serializer )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            // Only the commands key is read from an array; any other array property returns false.
            if( propertyName == PropertyNameCommands ) { SetCommands( existingValue, _commandCollectionConverter.ReadJsonGeneric( reader, serializer ) ); }
            else { return false; }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeNumber( ref CommandGroup existingValue, string propertyName, IConvertible value,
            ref IDirectJsonValidator validator )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            // Convert.ToUInt32 throws OverflowException for negatives or values above
            // uint.MaxValue; for example, -1 fails.
            if( propertyName == PropertyNameResult ) { existingValue.Result = Convert.ToUInt32( value, CultureInfo.InvariantCulture ); }
            else { return false; }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Naming", "CA1725:Parameternamen müssen mit der Basismethodendeklaration übereinstimmen", Justification = "Generated code." )]
        protected sealed override bool DeserializeString( ref CommandGroup existingValue, string propertyName, string value )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            if( propertyName == PropertyNameDomain ) { existingValue.Domain = value; }
            else { return false; }
            return true;
        }
        #endregion

        /// <summary>
        /// Only forwards the per-command wrapper to DirectCollectionJsonConverter&lt;Command&gt;,
        /// which gives the group converter a concrete collection type to hold.
        /// </summary>
        [SuppressMessage( "Design", "CA1034:Verschachtelte Typen nicht sichtbar machen", Justification = "Generated code." )]
        private sealed class CommandCollectionJsonConverter : DirectCollectionJsonConverter<Command>
        {
            [SuppressMessage( "Design", "CA1062:Argumente eines öffentlich sichtbaren Methode überprüfen", Justification = "Generated code." )]
            public CommandCollectionJsonConverter( ISlow<DirectJsonConverter<Command>> slowConverter )
                : base( slowConverter )
            {
            }
        }
    }
}
