/*
 * Gives resolvers a strongly typed surface for T. The object overloads of Resolver cast their
 * arguments to T and forward to the typed abstract methods, and CanResolve accepts T itself and
 * any type assignable to it.
 */
using System.Diagnostics;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a base class that provides resolve functionality for type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Resolver<T> : Resolver
    {
        #region Private stuff

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly System.Type s_type = typeof(T);

        #endregion

        #region Methods

        /// <inheritdoc/>
        public sealed override bool CanResolve(System.Type type) => s_type.IsAssignableFrom(type);

        /// <inheritdoc/>
        public abstract object ReadElement(T current, string element);

        /// <inheritdoc/>
        public sealed override object ReadElement(object current, string element)
        {
            // The cast throws InvalidCastException when current is not a T, while a null current
            // passes through when T is a reference type.
            return ReadElement((T)current, element);
        }

        /// <inheritdoc/>
        public abstract object WriteElement(T current, string element, object value, Converter converter);

        /// <inheritdoc/>
        public sealed override object WriteElement(object current, string element, object value, Converter converter)
        {
            return WriteElement((T)current, element, value, converter);
        }

        #endregion
    }
}
