/*
 * Single-type shorthand for CreatedNonNullable<T, T>, limited to reference types with a
 * parameterless constructor; both constructors forward to the base.
 */
namespace Internals.Reference
{
    internal class CreatedNonNullable<T> : CreatedNonNullable<T, T> where T : class, new()
    {
        #region Constructors

        public CreatedNonNullable(T value) : base(value)
        {
        }
        
        public CreatedNonNullable()
        {
        }

        #endregion
    }
}
