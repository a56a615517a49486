namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a base class that provides recursive resolve functionality.
    /// </summary>
    public abstract class RecursiveResolver<T> : Resolver<T>
    {
        /// <summary>
        /// Recursively accesses an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to read from.</param>
        /// <param name="element">Element that should be accessed. <see langword="null"/> to access <paramref name="current"/>.</param>
        /// <returns>The accessed element.</returns>
        public abstract T ReadElementRecursive(T current, string element);

        /// <summary>
        /// Recursively mutates an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to write to.</param>
        /// <param name="element">Element that should be mutated. <see langword="null"/> to mutate <paramref name="current"/>.</param>
        /// <param name="value">Object value that should be written.</param>
        /// <returns>The mutated element.</returns>
        public abstract T WriteElementRecursive(T current, string element, T value);

        /// <inheritdoc/>
        public sealed override object ReadElement(T current, string element)
        {
            // Forwards the untyped entry point to the recursive implementation.
            return ReadElementRecursive(current, element);
        }

        /// <inheritdoc/>
        public sealed override object WriteElement(T current, string element, object value, Converter converter)
        {
            // The converter is ignored, and value must already be a T, or the cast throws
            // InvalidCastException.
            return WriteElementRecursive(current, element, (T)value);
        }
    }
}
