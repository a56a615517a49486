/*
 * Resolves one element of a Value tree and returns a Value, so RecursiveResolveHandler can feed
 * each result into the next element. Vectors are indexed by an invariant integer, and structs and
 * maps by key. Event, Message and Alarm values go to their own resolvers, whose CLR results are
 * converted back with ToValue. Writes pass FromObject as the converter so those resolvers receive
 * the type they request. Any other value type throws InvalidOperationException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Substitution;
using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a class that provides recursive resolve functionality for <see cref="Value"/>.
    /// </summary>
    public sealed class RecursiveValueResolver : RecursiveResolver<Value>
    {
        #region ctor

        /// <summary>
        /// The constructor is private, so instances come only from DefaultResolver.
        /// </summary>
        private RecursiveValueResolver() { }

        #endregion

        #region Resolvers

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly EventResolver s_eventResolver = EventResolver.DefaultResolver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly MessageResolver s_messageResolver = MessageResolver.DefaultResolver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly AlarmResolver s_alarmResolver = AlarmResolver.DefaultResolver;

        #endregion

        #region Helpers

        private static int ToInt32(object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps a CLR result to a Value by exact runtime type. The three enums become integers, a
        /// Session is round-tripped through JSON, and any other type is cast directly. Because
        /// matching uses ==, a subclass of Session does not take the JSON path. Null stays null.
        /// </summary>
        private static Value ToValue(object value)
        {
            if (value == null) { return null; }

            var type = value.GetType();
            if (type == typeof(bool)) { return (bool)value; }
            if (type == typeof(int)) { return (int)value; }
            if (type == typeof(string)) { return (string)value; }
            if (type == typeof(Severity)) { return (Severity)value; }
            if (type == typeof(DateTime)) { return (DateTime)value; }
            if (type == typeof(AlarmState) ||
                type == typeof(AlarmConfirmationState) ||
                type == typeof(ValueType))
            {
                return ToInt32(value);
            }
            if (type == typeof(Session))
            {
                var session = (Session)value;
                return ValueExtensions.FromJson(session.ToJson());
            }
            return (Value)value;
        }

        /// <summary>
        /// Inverse of ToValue for the requested target type. For example, target AlarmState with a
        /// Value holding 2 gives (AlarmState)2. A null Value for Session yields null, and any type
        /// not listed gets the Value itself back.
        /// </summary>
        private static object FromValue(Value value, Type type)
        {
            type.ThrowIfNull(nameof(type));

            if (type == typeof(bool)) { return (bool)value; }
            if (type == typeof(int)) { return (int)value; }
            if (type == typeof(string)) { return (string)value; }
            if (type == typeof(Severity)) { return (Severity)value; }
            if (type == typeof(DateTime)) { return (DateTime)value; }
            if (type == typeof(AlarmState)) { return (AlarmState)(int)value; }
            if (type == typeof(AlarmConfirmationState)) { return (AlarmConfirmationState)(int)value; }
            if (type == typeof(ValueType)) { return (ValueType)(int)value; }
            if (type == typeof(Session))
            {
                if (value is null) { return null; }
                var json = value.ToJson();
                return SessionExtensions.FromJson(json);
            }
            return value;
        }

        /// <summary>
        /// Adapts FromValue to the (object, Type) converter shape so it can be handed to the event,
        /// message and alarm resolvers. A value that is not a Value makes the cast throw.
        /// </summary>
        private static object FromObject(object value, Type type)
        {
            return FromValue((Value)value, type);
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override Value ReadElementRecursive(Value current, string element)
        {
            // A null element returns current unchanged, even when current is null.
            if (element is null) { return current; }

            current.ThrowIfNull(nameof(current));

            var type = current.Type;
            switch (type)
            {
                case ValueType.Vector:
                    // int.Parse throws for a non-numeric element such as "x", and the exception
                    // reaches ResolveHandler's path loop, which stops there.
                    return current[int.Parse(element, CultureInfo.InvariantCulture)];

                case ValueType.Struct:
                case ValueType.Map:
                    return current[element];

                case ValueType.Event:
                    // Each of these kinds is unwrapped with its Get accessor and read by its
                    // dedicated resolver, and the result is converted back to Value.
                    return ToValue(s_eventResolver.ReadElement(current.GetEvent(), element));
                case ValueType.Message:
                    return ToValue(s_messageResolver.ReadElement(current.GetMessage(), element));
                case ValueType.Alarm:
                    return ToValue(s_alarmResolver.ReadElement(current.GetAlarm(), element));

                default:
                    throw new InvalidOperationException($"Cannot read from a value of the following type: {type}");
            }
        }

        /// <inheritdoc/>
        public override Value WriteElementRecursive(Value current, string element, Value value)
        {
            current.ThrowIfNull(nameof(current));

            // A null element replaces the content of current in place through IExchangeable, so
            // the returned instance is the same one the caller holds.
            if (element is null)
            {
                ((IExchangeable<Value>)current).Exchange(value);
                return current;
            }

            var type = current.Type;
            switch (type)
            {
                case ValueType.Vector:
                    {
                        // The index is parsed with invariant culture, and the stored element is
                        // read back as the result.
                        var index = int.Parse(element, CultureInfo.InvariantCulture);
                        current[index] = value;
                        return current[index];
                    }

                case ValueType.Struct:
                case ValueType.Map:
                    current[element] = value;
                    return current[element];

                case ValueType.Event:
                    // FromObject converts the incoming Value to the type the resolver requests for
                    // the element, and the resolver's result is mapped back with ToValue.
                    return ToValue(s_eventResolver.WriteElement(current.GetEvent(), element, value, FromObject));
                case ValueType.Message:
                    return ToValue(s_messageResolver.WriteElement(current.GetMessage(), element, value, FromObject));
                case ValueType.Alarm:
                    return ToValue(s_alarmResolver.WriteElement(current.GetAlarm(), element, value, FromObject));

                default:
                    throw new InvalidOperationException($"Cannot write to a value of the following type: {type}");
            }
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// Shared instance; the class holds no instance state.
        /// </summary>
        public static RecursiveValueResolver DefaultResolver { get; } = new RecursiveValueResolver();

        #endregion
    }
}
