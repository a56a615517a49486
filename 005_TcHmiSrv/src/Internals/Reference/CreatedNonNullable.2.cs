namespace Internals.Reference
{
    /// <summary>
    /// Replaces null with a new instance of TCreated, which is also the starting value when no
    /// value is given.
    /// </summary>
    internal class CreatedNonNullable<T, TCreated> : NonNullable<T> where T : class where TCreated : T, new()
    {
        #region Constructors

        public CreatedNonNullable(T value) : base(value ?? new TCreated())
        {
        }

        public CreatedNonNullable() : base(new TCreated())
        {
        }

        #endregion

        #region Methods

        protected override T CreateReplacement() => new TCreated();

        #endregion
    }
}
