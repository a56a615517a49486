namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a base class that provides resolve functionality.
    /// </summary>
    public abstract class Resolver
    {
        /// <summary>
        /// Determines whether the specified <paramref name="type"/> is supported.
        /// </summary>
        /// <param name="type"><see cref="System.Type"/> to check.</param>
        /// <returns>Check result.</returns>
        public abstract bool CanResolve(System.Type type);

        /// <summary>
        /// Accesses an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to read from.</param>
        /// <param name="element">Element that should be accessed. <see langword="null"/> to access <paramref name="current"/>.</param>
        /// <returns>The accessed element.</returns>
        public abstract object ReadElement(object current, string element);

        /// <summary>
        /// Mutates an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to write to.</param>
        /// <param name="element">Element that should be mutated. <see langword="null"/> to mutate <paramref name="current"/>.</param>
        /// <param name="value">Object value that should be written.</param>
        /// <param name="converter">Converter to cast <paramref name="value"/>.</param>
        /// <returns>The mutated element.</returns>
        public abstract object WriteElement(object current, string element, object value, Converter converter);

        /// <summary>
        /// Determines whether reading is possible
        /// </summary>
        public virtual bool CanRead => true;

        /// <summary>
        /// Determines whether writing is possible
        /// </summary>
        public virtual bool CanWrite => true;
    }
}
