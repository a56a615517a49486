/*
 * Holds a value that can be read once. GetValue returns the stored value and clears its
 * availability, and from then on it returns DefaultValue until SetValue stores a new value. The
 * implicit conversion to T goes through GetValue, so it also consumes the value. Nothing here
 * takes a lock; the concurrent subclass wraps each call in one.
 */
using System.Diagnostics;

namespace Internals.Synchronization.Properties
{
    internal class AutoResetProperty<T>
    {
        #region Constructors

        private AutoResetProperty(T value, T defaultValue, bool isAvailable)
        {
            _value = value;
            DefaultValue = defaultValue;
            _isAvailable = isAvailable;
        }

        public AutoResetProperty(T value, T defaultValue) :
            this(value, defaultValue, true)
        {
        }

        /// <summary>
        /// The value starts unavailable, so every read returns defaultValue until SetValue is
        /// called.
        /// </summary>
        public AutoResetProperty(T defaultValue) :
            this(defaultValue, defaultValue, false)
        {
        }

        public AutoResetProperty()
            : this(default(T))
        {
        }

        #endregion Constructors

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isAvailable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T _value;

        T Value => _isAvailable ? _value : DefaultValue;

        public T DefaultValue { get; }

        public virtual bool IsAvailable => _isAvailable;

        public virtual bool IsReadOnly => false;

        #endregion Properties

        #region Methods

        public static implicit operator T(AutoResetProperty<T> value)
        {
            return value.GetValue();
        }

        /// <summary>
        /// With value 5 and default 0, the first call returns 5 and each later call returns 0.
        /// </summary>
        public virtual T GetValue()
        {
            if (_isAvailable)
            {
                _isAvailable = false;
                return _value;
            }

            return DefaultValue;
        }

        public virtual void SetValue(T value)
        {
            _value = value;
            _isAvailable = true;
        }

        public virtual void Reset()
        {
            _isAvailable = false;
        }

        #endregion Methods
    }
}
