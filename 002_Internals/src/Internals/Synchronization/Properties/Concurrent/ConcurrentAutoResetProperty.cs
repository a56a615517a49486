/*
 * Adds a per-instance lock around every read, write and reset of the one-shot value. This makes
 * the check and the clear in GetValue happen together, so only one of several concurrent readers
 * receives the stored value and the others get the default.
 */
using System.Diagnostics;

namespace Internals.Synchronization.Properties.Concurrent
{
    internal class ConcurrentAutoResetProperty<T> : AutoResetProperty<T>
    {
        #region Constructors

        public ConcurrentAutoResetProperty(T value, T defaultValue)
            : base(value, defaultValue)
        {
        }

        public ConcurrentAutoResetProperty(T defaultValue) :
            base(defaultValue)
        {
        }

        public ConcurrentAutoResetProperty() :
            base()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Every override takes this lock. The implicit conversion takes it too, because it calls
        /// the virtual GetValue.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _valueLock = new();

        #endregion Properties

        #region Properties (overriden)

        /// <summary>
        /// The result can be stale as soon as the lock is released, so true here does not guarantee
        /// that a following GetValue returns the stored value.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                lock (_valueLock)
                {
                    return base.IsAvailable;
                }
            }
        }

        #endregion Properties (overriden)

        #region Methods (overriden)

        public override T GetValue()
        {
            lock (_valueLock)
            {
                return base.GetValue();
            }
        }

        public override void SetValue(T value)
        {
            lock (_valueLock)
            {
                base.SetValue(value);
            }
        }

        public override void Reset()
        {
            lock (_valueLock)
            {
                base.Reset();
            }
        }

        #endregion Methods (overriden)
    }
}
