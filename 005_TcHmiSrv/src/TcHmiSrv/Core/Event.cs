/*
 * Holds a received event: its name, domain, originating session, payload value and arrival time,
 * with deep and shallow copying, equality and ordering. Equality checks the runtime type and every
 * one of these fields, but ordering looks only at the arrival time, so two unequal events can
 * still sort as equal. The Context constructor takes the session and domain from the context;
 * everything else is set through properties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiSrv.Core.Duplication;
using Internals.Functions;
using Internals.Reference;
using TcHmiSrv.Core.Validators;

namespace TcHmiSrv.Core
{
    public class Event : IComparable<Event>, ICopyable<Event>, IEquatable<Event>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<String> _domain = new DefaultNonNullable<String>( String.Empty );

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<String> _name = new DefaultNonNullable<String>( String.Empty );

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CreatedNonNullable<Session, Session> _session = new CreatedNonNullable<Session, Session>();

        /// <summary>
        /// Starts at the Unix epoch, so an event built by either constructor keeps that time until
        /// TimeReceived is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _timeReceived = UnixTime.UnixEpoch;

        public Event()
        {

        }

        /// <summary>
        /// Only Session, Domain and Name come from the arguments; Payload stays null and
        /// TimeReceived stays at the epoch.
        /// </summary>
        public Event( Context context, String name )
        {
            context.ThrowIfNull( nameof( context ) );
            Session = context.Session;
            Domain = context.Domain;
            Name = name;
        }

        /// <summary>
        /// Always true for an event, so this term never tells two events apart in ==.
        /// </summary>
        public Boolean IsSet => true;
        public DateTime TimeReceived { get => _timeReceived; set => _timeReceived = value.ValidateDateTime(); }
        public Session Session { get => _session.Value; set => _session.Value = value; }
        public Value Payload { get; set; }
        public String Name { get => _name; set => _name.Value = value; }
        public String Domain { get => _domain; set => _domain.Value = value; }

        /// <summary>
        /// Two null references are equal and null never equals an instance; otherwise every field
        /// must match.
        /// </summary>
        public static Boolean operator ==( Event current, Event other )
        {
            if ( ReferenceEquals( current, null ) )
            {
                return ReferenceEquals( other, null );
            }
            if ( ReferenceEquals( other, null ) )
            {
                return false;
            }

            // Names and domains compare ordinally, so case differences make events unequal, and a
            // subclass instance never equals a plain Event.
            return current.GetType() == other.GetType()
                && current.IsSet == other.IsSet
                && String.Equals( current.Name, other.Name, StringComparison.Ordinal )
                && String.Equals( current.Domain, other.Domain, StringComparison.Ordinal )
                && DateTime.Equals( current.TimeReceived, other.TimeReceived )
                && EqualityComparer<Session>.Default.Equals( current.Session, other.Session )
                && EqualityComparer<Value>.Default.Equals( current.Payload, other.Payload );
        }

        public static Boolean operator !=( Event current, Event other )
        {
            return ! ( current == other );
        }

        /// <summary>
        /// Comparer&lt;Event&gt;.Default handles null itself (null sorts before any event), so
        /// these operators accept null while CompareTo does not.
        /// </summary>
        public static Boolean operator <( Event current, Event other )
        {
            return Comparer<Event>.Default.Compare( current, other ) < 0;
        }

        public static Boolean operator >( Event current, Event other )
        {
            return Comparer<Event>.Default.Compare( current, other ) > 0;
        }

        public static Boolean operator <=( Event current, Event other )
        {
            return Comparer<Event>.Default.Compare( current, other ) <= 0;
        }

        public static Boolean operator >=( Event current, Event other )
        {
            return Comparer<Event>.Default.Compare( current, other ) >= 0;
        }

        /// <summary>
        /// Hashes the same fields that == compares apart from type and IsSet, so equal events give
        /// equal hash codes.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return HashCodeHelper<Value>.Default.GenerateRecursive( Name, Domain, TimeReceived, Session, Payload );
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Orders by TimeReceived alone; an event received at the epoch sorts before one stamped
        /// later, whatever its name.
        /// </summary>
        public Int32 CompareTo( Event other )
        {
            other.ThrowIfNull( nameof( other ) );
            return Comparer<DateTime>.Default.Compare( TimeReceived, other.TimeReceived );
        }

        /// <summary>
        /// String.Copy gives new string instances with the same characters, so the copy still
        /// compares equal to the original under the ordinal checks in ==.
        /// </summary>
        public Event DeepCopy()
        {
            return new Event
            {
                Payload = Payload?.DeepCopy(),
                Session = Session?.DeepCopy(),
                Domain = String.Copy( Domain ),
                Name = String.Copy( Name ),
                TimeReceived = TimeReceived
            };
        }

        /// <summary>
        /// The payload is not renewed, so the copy and the original share one Payload object.
        /// </summary>
        public Event ShallowCopy()
        {
            // The field wrappers are renewed, so changing Name, Domain or Session on the copy
            // leaves the original unchanged.
            var copy = MemberwiseClone() as Event;
            copy._domain = new DefaultNonNullable<String>( String.Empty ) { Value = _domain.Value };
            copy._name = new DefaultNonNullable<String>( String.Empty ) { Value = _name.Value };
            copy._session = new CreatedNonNullable<Session, Session>( _session.Value );
            return copy;
        }

        public Boolean Equals( Event other )
        {
            return this == other;
        }

        /// <summary>
        /// Any object that is not an Event becomes null here and so compares unequal to this
        /// instance.
        /// </summary>
        public override Boolean Equals( Object obj )
        {
            return Equals( obj as Event );
        }
    }
}
