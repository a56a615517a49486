/*
 * Holds a value that can be read once: GetValue returns the stored value and marks it consumed,
 * and later reads return DefaultValue until SetValue stores a new one. No locking is done here;
 * the concurrent subclass wraps each member in a lock.
 */
using System.Diagnostics;

namespace Internals.Synchronization.Properties;

internal class AutoResetProperty<T>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _isAvailable;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    T _value;

    private AutoResetProperty(T value, T defaultValue, bool isAvailable)
    {
        _value = value;
        DefaultValue = defaultValue;
        _isAvailable = isAvailable;
    }

    /// <summary>
    /// Starts available: new AutoResetProperty&lt;int&gt;(5, 0) yields 5 on the first GetValue and
    /// 0 on every later one.
    /// </summary>
    public AutoResetProperty(T value, T defaultValue)
        : this(value, defaultValue, true)
    { }

    public AutoResetProperty(T defaultValue)
        : this(defaultValue, defaultValue, false)
    { }

    public AutoResetProperty()
        : this(default)
    { }

    private T Value => _isAvailable ? _value : DefaultValue;

    public T DefaultValue { get; }

    public virtual bool IsAvailable => _isAvailable;

    public virtual bool IsReadOnly => false;

    /// <summary>
    /// The conversion calls GetValue, so merely assigning the property to a T consumes the stored
    /// value.
    /// </summary>
    public static implicit operator T(AutoResetProperty<T> value) => value.GetValue();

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

    public virtual void Reset() => _isAvailable = false;
}
