/*
 * AutoResetProperty variant that reports itself read-only and throws InvalidOperationException
 * from SetValue, so its value can't be replaced through that method.
 */
namespace Internals.Synchronization.Properties
{
    using System;

    internal class SingleResetProperty<T> : AutoResetProperty<T>
    {
        #region Properties

        public sealed override bool IsReadOnly => true;

        #endregion

        #region Constructors

        public SingleResetProperty(T value, T defaultValue) : base(value, defaultValue)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sealed so derived types can't bring setting back.
        /// </summary>
        public sealed override void SetValue(T value)
        {
            throw new InvalidOperationException("Cannot set the value of a read-only auto reset property.");
        }

        #endregion
    }
}
