namespace Internals.Reference
{
    /// <summary>
    /// Holds a reference that never reads as null. A derived class decides what a null value is
    /// replaced with.
    /// </summary>
    internal abstract class NonNullable<T> where T : class
    {
        #region Field members

        private T _value;

        #endregion

        #region Constructors

        protected NonNullable(T value)
        {
            _value = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting null stores the replacement of the derived class instead.
        /// </summary>
        public T Value
        {
            get => _value;
            set => _value = value ?? CreateReplacement();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives the value stored in place of null.
        /// </summary>
        protected abstract T CreateReplacement();

        #endregion

        #region Operators

        public static implicit operator T(NonNullable<T> nonNullable) => nonNullable.ThrowIfNull().Value;

        #endregion
    }
}
