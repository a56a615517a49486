using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Duplication;
using Internals.Functions;
using Internals.Reference;
using TcHmiSrv.Core.Validators;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// Holds all data for a specific alarm.
    /// </summary>
    public class Alarm
        : ILocalizable, IComparable<Alarm>, ICopyable<Alarm>
    {
        #region Fields

        /// <summary>
        /// Holds the alarm state derived from the two clear and confirm timestamps. It is written
        /// only through the AlarmState setter or by DeepCopy, so IsActive stays in step with it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AlarmState _alarmState;

        /// <summary>
        /// Holds the value for the domain property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _domain = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the value for the name property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _name = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Starts as Reset. Because of the || in UpdateActiveState, only Wait can make an alarm
        /// active once it has been cleared.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AlarmConfirmationState _confirmationState
            = AlarmConfirmationState.Reset;

        /// <summary>
        /// UnixEpoch stands for "not cleared yet". UpdateAlarmState compares against it exactly, so
        /// any other value counts as cleared.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _timeCleared = UnixTime.UnixEpoch;

        /// <summary>
        /// UnixEpoch stands for "not confirmed yet", compared exactly in UpdateAlarmState.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _timeConfirmed = UnixTime.UnixEpoch;
        
        /// <summary>
        /// UnixEpoch until the context constructor sets the current UTC time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _timeRaised = UnixTime.UnixEpoch;

        #endregion

        #region Properties

        /// <summary>
        /// This is recomputed whenever AlarmState or ConfirmationState is assigned, so a value set
        /// here lasts only until the next state or timestamp change.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Gets or sets the severity for this alarm.
        /// </summary>
        public Severity Severity { get; set; } = Severity.Info;

        /// <summary>
        /// Gets the parameters for this alarm.
        /// </summary>
        /// <remarks>
        /// Note that this value is expected to always be set.
        /// </remarks>
        public Value Parameters { get; private set; } = new Value { Type = ValueType.Map };

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Name empty, which makes IsSet false and leaves every timestamp at UnixEpoch.
        /// </summary>
        public Alarm()
        { }

        /// <summary>
        /// Initialize a new instance of the <see cref="Alarm"/> class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name">The name of the parameter. Translations are resolved based on this parameter value.</param>
        /// <exception cref="ArgumentNullException">
        ///     Always set if <paramref name="context"/> is <see langword="null"/>.
        /// </exception>
        public Alarm(Context context, string name)
        {
            // Throws before any member is written, so a failed call leaves no half-built alarm.
            context.ThrowIfNull(nameof(context));

            Domain = context.Domain;
            Name = name;
            // The raise time is passed through the same validation as the setter, so it is stored
            // in the accepted date range.
            TimeRaised = DateTime.UtcNow.ValidateDateTime();
        }

        #endregion

        #region ILocalizable

        /// <summary>
        /// Depends only on Name, so an alarm built with a null or empty name is reported as unset.
        /// </summary>
        public bool IsSet => !String.IsNullOrEmpty(Name);

        /// <summary>
        /// Gets an identifier that may be used to identify this alarm by the outside world.
        /// </summary>
        public int Id { get; set; }

        #endregion ILocalizable

        #region Timestamps

        public DateTime TimeRaised
        {
            get => _timeRaised;
            // Unlike the other two timestamps, setting the raise time does not recompute
            // AlarmState or IsActive.
            set => _timeRaised = value.ValidateDateTime();
        }

        public DateTime TimeCleared
        {
            get => _timeCleared;
            set
            {
                _timeCleared = value.ValidateDateTime();
                // The validated value must be stored before UpdateAlarmState runs, because that
                // method reads it back through the getter.
                UpdateAlarmState();
            }
        }

        public DateTime TimeConfirmed
        {
            get => _timeConfirmed;
            set
            {
                _timeConfirmed = value.ValidateDateTime();
                // Store first, then derive. This chain also rewrites AlarmState and, through it,
                // IsActive.
                UpdateAlarmState();
            }
        }

        #endregion

        public AlarmState AlarmState
        {
            [return: NotNull]
            get { return _alarmState; }
            set
            {
                _alarmState = value;
                // Every state assignment recomputes IsActive and overwrites any value set on it
                // directly.
                UpdateActiveState();
            }
        }

        public AlarmConfirmationState ConfirmationState
        {
            [return: NotNull]
            get { return _confirmationState; }
            set
            {
                _confirmationState = value;
                // A confirmation change alone can flip IsActive. For example, Wait makes a
                // ClearedAndConfirmed alarm active again.
                UpdateActiveState();
            }
        }

        #region ILocalizable

        /// <summary>
        /// Holds the alarm domain.
        /// </summary>
        public string Domain
        {
            [return: NotNullIfNotNull(nameof(_domain))]
            get { return _domain; }
            set { _domain.Value = value; }
        }

        /// <summary>
        /// Holds the alarm name.
        /// </summary>
        public string Name
        {
            [return: NotNullIfNotNull(nameof(_name))]
            get { return _name; }
            set { _name.Value = value; }
        }

        public ValueType Type => ValueType.Alarm;

        #endregion // ILocalizable

        #region Operators

        /// <summary>
        /// Determines whether the specified <see cref="Alarm"/> instances are considered equal. 
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(Alarm? current, Alarm? other)
        {
            if (current is null)
                return other is null;

            if (other is null)
                return false;

            // The GetType check means an instance of a derived type never equals a base Alarm with
            // the same data. IsActive is compared too, even though it is derived.
            return current.GetType() == other.GetType()
                   && current.IsSet == other.IsSet
                   && current.IsActive == other.IsActive
                   && current.Id == other.Id
                   && current.Severity == other.Severity
                   && current.AlarmState == other.AlarmState
                   && current.ConfirmationState == other.ConfirmationState
                   && current.Type == other.Type
                   && String.Equals(current.Name, other.Name, StringComparison.Ordinal)
                   && String.Equals(current.Domain, other.Domain, StringComparison.Ordinal)
                   && DateTime.Equals(current.TimeRaised, other.TimeRaised)
                   && DateTime.Equals(current.TimeCleared, other.TimeCleared)
                   && DateTime.Equals(current.TimeConfirmed, other.TimeConfirmed)
                   && EqualityComparer<Value?>.Default.Equals(current.Parameters, other.Parameters)
                ;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Alarm"/> instances are considered unequal. 
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="false"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="true"/>.
        /// </returns>
        public static bool operator !=(Alarm current, Alarm other)
            => !(current == other);

        /// <summary>
        /// Compares the value of two <see cref="Alarm"/> values to determine which is
        /// less than the other.
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="current"/> is
        /// less than the value of <paramref name="other"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator <(Alarm current, Alarm other)
            => Comparer<Alarm>.Default.Compare(current, other) < 0;

        /// <summary>
        /// Compares the value of two <see cref="Alarm"/> values to determine which is
        /// greater than the other.
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="current"/> is
        /// greater than the value of <paramref name="other"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator >(Alarm current, Alarm other)
            => Comparer<Alarm>.Default.Compare(current, other) > 0;

        /// <summary>
        /// Compares the value of two <see cref="Alarm"/> values to determine which is
        /// less than or equal to the other.
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="current"/> is
        /// less than or equal to the value of <paramref name="other"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator <=(Alarm current, Alarm other)
            => Comparer<Alarm>.Default.Compare(current, other) <= 0;

        /// <summary>
        /// Compares the value of two <see cref="Alarm"/> values to determine which is
        /// greater than or equal to the other.
        /// </summary>
        /// <param name="current">The <see cref="Alarm"/> to compare.</param>
        /// <param name="other">The <see cref="Alarm"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="current"/> is
        /// greater than or equal to the value of <paramref name="other"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator >=(Alarm current, Alarm other)
            => Comparer<Alarm>.Default.Compare(current, other) >= 0;

        #endregion

        /// <summary>
        /// Maps the two "unset" checks to a state. Both at epoch gives Raised. Only confirmed gives
        /// Confirmed. Only cleared gives Cleared. Both set gives ClearedAndConfirmed.
        /// </summary>
        private void UpdateAlarmState()
        {
            bool isTimeClearedEpoch = TimeCleared.Equals(UnixTime.UnixEpoch);
            bool isTimeConfirmedEpoch = TimeConfirmed.Equals(UnixTime.UnixEpoch);

            if (isTimeClearedEpoch && isTimeConfirmedEpoch)
            {
                AlarmState = AlarmState.Raised;
            }
            else if (isTimeClearedEpoch)
            {
                AlarmState = AlarmState.Confirmed;
            }
            else if (isTimeConfirmedEpoch)
            {
                AlarmState = AlarmState.Cleared;
            }
            else
            {
                AlarmState = AlarmState.ClearedAndConfirmed;
            }
        }

        /// <summary>
        /// An alarm is active while it is still uncleared (Raised or Confirmed), or while its
        /// confirmation is in Wait.
        /// </summary>
        private void UpdateActiveState()
            => IsActive = _alarmState == AlarmState.Raised
                          || _alarmState == AlarmState.Confirmed
                          || _confirmationState == AlarmConfirmationState.Wait;

        /// <summary>
        /// Uses the same members as equality, so equal alarms hash alike. Mutating any of them
        /// while the alarm is a dictionary key loses the entry.
        /// </summary>
        public override int GetHashCode()
            => HashCodeHelper<Value?>.Default.GenerateRecursive(
                Id,
                Severity,
                Type,
                Name,
                Domain,
                TimeRaised,
                TimeCleared,
                TimeConfirmed,
                AlarmState,
                ConfirmationState,
                IsActive,
                Parameters
            );

        public override string ToString()
            => Name;

        #region IComparable

        /// <summary>
        /// Orders only by raise time. Two alarms with the same TimeRaised compare as 0 even when ==
        /// is false. Throws for a null argument.
        /// </summary>
        public int CompareTo(Alarm other) // IComparable<Alarm>
        {
            other.ThrowIfNull(nameof(other));
            
            return Comparer<DateTime>.Default.Compare(TimeRaised, other.TimeRaised);
        }

        #endregion // IComparable

        #region ICopyable

        /// <summary>
        /// Copies timestamps and state into the backing fields directly, so no setter runs
        /// UpdateAlarmState. IsActive is taken over exactly as it is rather than recomputed.
        /// </summary>
        public Alarm DeepCopy() // IDeepCopyable<Alarm>
        {
            return new Alarm()
            {
                Parameters = Parameters?.DeepCopy(),
                Domain = String.Copy(Domain),
                Name = String.Copy(Name),
                _timeRaised = TimeRaised,
                _timeCleared = TimeCleared,
                _timeConfirmed = TimeConfirmed,

                _alarmState = AlarmState,

                // These are set via the other instance's properties.
                _confirmationState = ConfirmationState,
                IsActive = IsActive,

                Id = Id,
                Severity = Severity,
            };
        }

        /// <summary>
        /// Copies the field references, so the copy shares the Parameters value with this instance.
        /// The domain and name get their own holders, so setting them on the copy leaves this
        /// instance unchanged.
        /// </summary>
        public Alarm ShallowCopy() // IShallowCopyable<Alarm>
        {
            var copy = MemberwiseClone() as Alarm;
            copy._domain = new DefaultNonNullable<string>(String.Empty) { Value = _domain.Value };
            copy._name = new DefaultNonNullable<string>(String.Empty) { Value = _name.Value };
            return copy;
        }

        #endregion // ICopyable

        #region IEquatable

        /// <summary>
        /// Full value equality through the == operator, not reference equality.
        /// </summary>
        public bool Equals(Alarm other)
            => this == other;

        /// <summary>
        /// Any object that is not an Alarm, including null, yields false.
        /// </summary>
        public override bool Equals(object obj)
            => Equals(obj as Alarm);

        #endregion // IEquatable
    }
}
