namespace Internals.Reference
{
    /// <summary>
    /// Replaces null with the default value given to the constructor, which is also the starting
    /// value.
    /// </summary>
    internal class DefaultNonNullable<T> : NonNullable<T> where T : class
    {
        #region Field members

        private readonly T _defaultValue;

        #endregion

        #region Constructors

        public DefaultNonNullable(T defaultValue) : base(defaultValue.ThrowIfNull())
        {
            _defaultValue = defaultValue;
        }

        #endregion

        #region Methods

        protected override T CreateReplacement() => _defaultValue;

        #endregion
    }
}
