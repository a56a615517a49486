/*
 * Holds a message with a severity, name, domain, raise time and a map value of parameters, with
 * deep and shallow copying, equality and ordering. Equality checks the runtime type and all these
 * fields, while ordering looks only at TimeRaised. The Context constructor stamps the current UTC
 * time; the parameterless one leaves the time at the Unix epoch. A message counts as set only once
 * it has a non-empty name.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiSrv.Core.Duplication;
using Internals.Functions;
using Internals.Reference;
using TcHmiSrv.Core.Validators;

namespace TcHmiSrv.Core
{
    public class Message : ILocalizable, IComparable<Message>, ICopyable<Message>, IEquatable<Message>
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DefaultNonNullable<String> _domain = new DefaultNonNullable<String>( String.Empty );

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DefaultNonNullable<String> _name = new DefaultNonNullable<String>( String.Empty );

        /// <summary>
        /// Stays at the Unix epoch for messages built with the parameterless constructor.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DateTime _timeRaised = UnixTime.UnixEpoch;

        /// <summary>
        /// Defaults to Info, so a message built without arguments has that severity.
        /// </summary>
        public Severity Severity { get; set; } = Severity.Info;

        /// <summary>
        /// Starts as an empty map; the private setter means outside code can change its contents
        /// but not replace it.
        /// </summary>
        public Value Parameters { get; private set; } = new Value { Type = ValueType.Map };

        public Message()
        {

        }

        /// <summary>
        /// Besides the context's domain, the raise time is taken here from the UTC clock, so two
        /// messages created in sequence usually order by creation.
        /// </summary>
        public Message( Context context, Severity severity, String name )
        {
            context.ThrowIfNull( nameof( context ) );

            Severity = severity;
            Domain = context.Domain;
            Name = name;
            TimeRaised = DateTime.UtcNow.ValidateDateTime();
        }

        /// <summary>
        /// An empty or null name leaves the message unset, and this flag takes part in equality.
        /// </summary>
        public Boolean IsSet => ! String.IsNullOrEmpty( Name );

        public DateTime TimeRaised { get => _timeRaised; set => _timeRaised = value.ValidateDateTime(); }

        public String Domain { get => _domain; set => _domain.Value = value; }

        public String Name { get => _name; set => _name.Value = value; }

        /// <summary>
        /// Fixed for every message, so it never decides equality or the hash between two messages.
        /// </summary>
        public ValueType Type => ValueType.Message;

        public static Boolean operator ==( Message current, Message other )
        {
            if ( ReferenceEquals( current, null ) )
            {
                return ReferenceEquals( other, null );
            }
            if ( ReferenceEquals( other, null ) )
            {
                return false;
            }

            // Ordinal string checks mean names differing only in case are unequal; a subclass
            // instance never equals a plain Message.
            return current.GetType() == other.GetType()
                && current.IsSet == other.IsSet
                && current.Severity == other.Severity
                && current.Type == other.Type
                && String.Equals( current.Name, other.Name, StringComparison.Ordinal )
                && String.Equals( current.Domain, other.Domain, StringComparison.Ordinal )
                && DateTime.Equals( current.TimeRaised, other.TimeRaised )
                && EqualityComparer<Value>.Default.Equals( current.Parameters, other.Parameters );
        }

        public static Boolean operator !=( Message current, Message other )
        {
            return ! ( current == other );
        }

        /// <summary>
        /// Comparer&lt;Message&gt;.Default places null before any message, so these operators work
        /// with null operands.
        /// </summary>
        public static Boolean operator <( Message current, Message other )
        {
            return Comparer<Message>.Default.Compare( current, other ) < 0;
        }

        public static Boolean operator >( Message current, Message other )
        {
            return Comparer<Message>.Default.Compare( current, other ) > 0;
        }

        public static Boolean operator <=( Message current, Message other )
        {
            return Comparer<Message>.Default.Compare( current, other ) <= 0;
        }

        public static Boolean operator >=( Message current, Message other )
        {
            return Comparer<Message>.Default.Compare( current, other ) >= 0;
        }

        public override Int32 GetHashCode()
        {
            // Uses the same fields as == except type and IsSet, keeping equal messages on equal
            // hash codes.
            return HashCodeHelper<Value>.Default.GenerateRecursive( Severity, Type, Name, Domain, TimeRaised, Parameters );
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only TimeRaised decides the order; severity and name play no part, so an Error raised
        /// earlier sorts before a later Info.
        /// </summary>
        public Int32 CompareTo( Message other )
        {
            other.ThrowIfNull( nameof( other ) );
            return Comparer<DateTime>.Default.Compare( TimeRaised, other.TimeRaised );
        }

        /// <summary>
        /// The Parameters map is deep-copied, so editing the copy's parameters leaves the
        /// original's untouched.
        /// </summary>
        public Message DeepCopy()
        {
            return new Message
            {
                Parameters = Parameters?.DeepCopy(),
                Domain = String.Copy( Domain ),
                Name = String.Copy( Name ),
                TimeRaised = TimeRaised,
                Severity = Severity
            };
        }

        public Message ShallowCopy()
        {
            // Shares the Parameters value with the original, so later edits on one show on the
            // other. The domain and name get their own wrappers.
            var copy = MemberwiseClone() as Message;
            copy._domain = new DefaultNonNullable<String>( String.Empty ) { Value = _domain.Value };
            copy._name = new DefaultNonNullable<String>( String.Empty ) { Value = _name.Value };
            return copy;
        }

        public Boolean Equals( Message other )
        {
            return this == other;
        }

        /// <summary>
        /// A non-Message argument turns into null and therefore compares unequal.
        /// </summary>
        public override Boolean Equals( Object obj )
        {
            return Equals( obj as Message );
        }
    }
}
