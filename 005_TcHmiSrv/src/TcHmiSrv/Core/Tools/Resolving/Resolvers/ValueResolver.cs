/*
 * Resolves one element of a Value and returns a plain object, not necessarily a Value. Vectors
 * take an invariant integer index and structs and maps a key, and both are read and written
 * directly. Event, Message and Alarm values are unwrapped and passed to the default
 * ObjectResolver, so their members are reached by reflection and come back as CLR objects. Writes
 * to vectors, structs, maps or the whole value first turn the input into a Value through the
 * caller's converter.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Substitution;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a class that provides resolve functionality for <see cref="Value"/>.
    /// </summary>
    public sealed class ValueResolver : Resolver<Value>
    {
        #region ctor

        private ValueResolver() { }

        #endregion

        #region Methods

        /// <summary>
        /// Asks converter for a Value and casts the result, so a converter returning another type
        /// makes the cast throw.
        /// </summary>
        private static Value Convert(object value, Converter converter)
        {
            converter.ThrowIfNull(nameof(converter));
            return (Value)converter(value, typeof(Value));
        }

        /// <inheritdoc/>
        public override object ReadElement(Value current, string element)
        {
            // A null element returns current itself, and this is checked before current is
            // validated.
            if (element is null) { return current; }

            current.ThrowIfNull(nameof(current));
            var type = current.Type;
            switch (type)
            {
                case ValueType.Vector:
                    return current[int.Parse(element, CultureInfo.InvariantCulture)];

                case ValueType.Struct:
                case ValueType.Map:
                    return current[element];

                case ValueType.Event:
                    return s_objectResolver.ReadElement(current.GetEvent(), element);
                case ValueType.Message:
                    return s_objectResolver.ReadElement(current.GetMessage(), element);
                case ValueType.Alarm:
                    return s_objectResolver.ReadElement(current.GetAlarm(), element);

                default:
                    throw new InvalidOperationException($"Cannot read from a value of the following type: {type}");
            }
        }

        /// <inheritdoc/>
        public override object WriteElement(Value current, string element, object value, Converter converter)
        {
            current.ThrowIfNull(nameof(current));

            // A null element swaps the converted value into current via IExchangeable, keeping the
            // same instance.
            if (element is null)
            {
                ((IExchangeable<Value>)current).Exchange(Convert(value, converter));
                return current;
            }

            var type = current.Type;
            switch (type)
            {
                case ValueType.Vector:
                    {
                        var index = int.Parse(element, CultureInfo.InvariantCulture);
                        current[index] = Convert(value, converter);
                        return current[index];
                    }

                case ValueType.Struct:
                case ValueType.Map:
                    current[element] = Convert(value, converter);
                    return current[element];

                // Event, Message and Alarm writes pass converter through unchanged, so
                // ObjectResolver converts to the member's own type rather than to Value.
                case ValueType.Event:
                    return s_objectResolver.WriteElement(current.GetEvent(), element, value, converter);
                case ValueType.Message:
                    return s_objectResolver.WriteElement(current.GetMessage(), element, value, converter);
                case ValueType.Alarm:
                    return s_objectResolver.WriteElement(current.GetAlarm(), element, value, converter);

                default:
                    throw new InvalidOperationException($"Cannot write to a value of the following type: {type}");
            }
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// The default ObjectResolver, with IncludeFlags.All and DefaultLookup, resolves members of
        /// events, messages and alarms.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Resolver s_objectResolver = ObjectResolver.DefaultResolver;

        /// <summary>
        /// Gets an instance of the <see cref="ValueResolver"/> class.
        /// </summary>
        public static ValueResolver DefaultResolver { get; } = new ValueResolver();

        #endregion
    }
}
