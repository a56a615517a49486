/*
 * Locked one-shot values whose stored value cannot be replaced: SetValue always throws, so after
 * the first read only the default comes back. Reset, which is not overridden, can still discard
 * the value unread. The bool form defaults to the negation of its value, so when threads read a
 * new instance, exactly one sees true unless Reset runs first.
 */
using System;

namespace Internals.Synchronization.Properties.Concurrent
{
    internal class ConcurrentFirstResetProperty<T> : ConcurrentAutoResetProperty<T>
    {
        #region Constructors

        public ConcurrentFirstResetProperty(T value, T defaultValue)
            : base(value, defaultValue)
        {
        }

        #endregion Constructors

        #region Properties

        public sealed override bool IsReadOnly => true;

        #endregion Properties

        #region Methods

        public sealed override void SetValue(T value)
        {
            throw new InvalidOperationException("Cannot set the value of a read-only auto reset property.");
        }

        #endregion Methods
    }

    internal sealed class ConcurrentFirstResetProperty : ConcurrentFirstResetProperty<bool>
    {
        #region Constructors

        public ConcurrentFirstResetProperty(bool value)
            : base(value, !value)
        {
        }

        public ConcurrentFirstResetProperty()
            : this(true)
        {
        }

        #endregion Constructors
    }
}
