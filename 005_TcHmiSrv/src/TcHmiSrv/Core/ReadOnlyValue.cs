/*
 * Wraps each supported kind of data in a Value that reports itself read-only and rejects later
 * changes. Its constructors pass the data straight to the base Value, and the overrides of
 * ModifyValue and ChangeType throw InvalidOperationException instead of changing anything.
 */
namespace TcHmiSrv.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;

    internal sealed class ReadOnlyValue : Value
    {
        #region Constructors

        public ReadOnlyValue()
        {
        }

        public ReadOnlyValue(bool value) : base(value)
        {
        }

        public ReadOnlyValue(int value) : base(value)
        {
        }

        public ReadOnlyValue(uint value) : base(value)
        {
        }

        public ReadOnlyValue(long value) : base(value)
        {
        }

        public ReadOnlyValue(double value) : base(value)
        {
        }

        public ReadOnlyValue(string value) : base(value)
        {
        }

        public ReadOnlyValue(Alarm value) : base(value)
        {
        }

        public ReadOnlyValue(byte[] value) : base(value)
        {
        }

        public ReadOnlyValue(Event value) : base(value)
        {
        }

        public ReadOnlyValue(Message value) : base(value)
        {
        }

        public ReadOnlyValue(DateTime value) : base(value)
        {
        }

        public ReadOnlyValue(TimeSpan value) : base(value)
        {
        }

        /// <summary>
        /// The cast to IList&lt;Value&gt; picks the base list constructor for a read-only
        /// collection.
        /// </summary>
        public ReadOnlyValue(ReadOnlyCollection<Value> value) : base((IList<Value>)value)
        {
        }

        /// <summary>
        /// The dictionary type must be Map or Struct; HasAdditionalProperties runs while the base
        /// arguments are evaluated, so any other type throws before the base constructor runs.
        /// </summary>
        public ReadOnlyValue(ReadOnlyDictionary<string, Value> value, ValueType type) : base((IDictionary<string, Value>)value, HasAdditionalProperties(type))
        {
        }

        #endregion

        #region Properties

        public override bool IsReadOnly => true;

        #endregion

        #region Methods

        /// <summary>
        /// Maps Map to true and Struct to false, the flag passed with the dictionary to the base
        /// constructor; every other ValueType throws ArgumentException naming all three types.
        /// </summary>
        private static bool HasAdditionalProperties(ValueType type)
        {
            switch (type)
            {
                case ValueType.Map:
                    return true;
                case ValueType.Struct:
                    return false;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The type of the value must be '{0}' or '{1}' instead of '{2}'.", ValueType.Map, ValueType.Struct, type), nameof(type));
            }
        }

        /// <summary>
        /// Every modification routed here fails, whatever type or value is passed.
        /// </summary>
        internal override void ModifyValue(ValueType type, object value)
        {
            throw new InvalidOperationException("Cannot modify a read-only value.");
        }

        internal override void ChangeType(ValueType type, bool throwOnError)
        {
            throw new InvalidOperationException("Cannot change the type of a read-only value.");
        }

        #endregion
    }
}
