/*
 * Makes the one-shot value read-only. SetValue always throws, so the first read returns the
 * constructor's value and every later read returns the default. Reset, which is not overridden,
 * can still discard the value unread. The bool form defaults to the negation of its value, so a
 * new instance reads true once and false after that.
 */
using System;

namespace Internals.Synchronization.Properties
{
    internal class FirstResetProperty<T> : AutoResetProperty<T>
    {
        #region Constructors

        public FirstResetProperty(T value, T defaultValue)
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

    internal sealed class FirstResetProperty : FirstResetProperty<bool>
    {
        #region Constructors

        public FirstResetProperty(bool value)
            : base(value, !value)
        {
        }

        public FirstResetProperty()
            : this(true)
        {
        }

        #endregion Constructors
    }
}
