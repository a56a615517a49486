using System;
using System.Collections.Generic;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.Resolving.Resolvers;

namespace TcHmiSrv.Core.Tools.Resolving.Handlers
{
    using Internals.Collections.Generic.Extensions;

    /// <summary>
    /// Represents a class that provides reading and writing arbitrary elements.
    /// </summary>
    public abstract class ResolveHandler<T>
    {
        #region Properties

        /// <summary>
        /// Gets something with details for exception messages.
        /// </summary>
        protected virtual string? Description { get; }

        /// <summary>
        /// Determines whether reading is possible
        /// </summary>
        public virtual bool CanRead => true;

        /// <summary>
        /// Determines whether writing is possible
        /// </summary>
        public virtual bool CanWrite => true;

        #endregion

        #region Methods

        #region Helper

        /// <summary>
        /// Accesses or mutates elements of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to read from or write to.</param>
        /// <param name="elements">Elements that should be read or written.</param>
        /// <param name="value">Object value that should be written. Pass <see langword="null"/> to read values.</param>
        /// <param name="converter">Converter to cast <paramref name="value"/> when writing values. Pass <see langword="null"/> to read values.</param>
        /// <param name="throwOnError">Determines whether to throw an exception when resolving fails.</param>
        /// <returns>The accessed element.</returns>
        private T ResolveElements(ref T current, Queue<string> elements, object value, Converter converter, bool throwOnError)
        {
            elements.ThrowIfNull(nameof(elements));
            T previous = current;
            while (elements.Count > 0)
            {
                var element = elements.Dequeue();
                try
                {
                    // When a converter is given, the last element is written rather than read. Its
                    // parent, previous, is the object that gets mutated.
                    if (elements.IsEmptyCollection() && converter is not null)
                    {
                        // So we do not read anymore element ...
                        return WriteElement(previous, element, value, converter);
                    }
                    // Descends one level. After the loop, previous is the element the whole path
                    // points to.
                    previous = ReadElement(previous, element);
                }
                catch (Exception ex)
                {
                    // On failure the failing element is put back at the front of the queue, so the
                    // queue and the message both show the unresolved rest of the path, starting
                    // with the element that failed.
                    elements.EnqueueBegin(element);
                    if (throwOnError)
                    {
                        throw new ArgumentException($"{(converter is null ? $"Reading" : $"Writing")} {Description ?? $"an instance of type '{(previous is null ? typeof(T) : previous.GetType())}'"} failed. See inner exception for details. Remaining elements: {TcHmiApplication.JoinPath(elements)}", element, ex);
                    }
                    // Without throwing, the deepest object reached is returned. On writes this
                    // means no write took place.
                    return previous;
                }
            }
            if (converter is not null)
            {
                //So data can be exchanged, when required ...
                return current = WriteElement(previous, null!, value, converter);
            }
            return previous;
        }

        #endregion

        /// <summary>
        /// Accesses elements of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to read from.</param>
        /// <param name="elements">Elements that should be read.</param>
        /// <param name="throwOnError">Determines whether to throw an exception when resolving fails.</param>
        /// <returns>The accessed element.</returns>
        /// <exception cref="General.TcHmiException">Thrown for various error cases in native methods.</exception>
        public T ReadElements(T current, Queue<string> elements, bool throwOnError)
        {
            // A null converter tells ResolveElements that this is a read.
            return ResolveElements(ref current, elements, null!, null!, throwOnError);
        }

        /// <summary>
        /// Mutates elements of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to write to.</param>
        /// <param name="elements">Elements that should be written.</param>
        /// <param name="value">Object value that should be written.</param>
        /// <param name="converter">Converter to cast <paramref name="value"/>.</param>
        /// <param name="throwOnError">Determines whether to throw an exception when resolving fails.</param>
        /// <returns>The mutated element.</returns>
        /// <exception cref="General.TcHmiException">Thrown for various error cases in native methods.</exception>
        public T WriteElements(ref T current, Queue<string> elements, object value, Converter converter, bool throwOnError)
        {
            converter.ThrowIfNull(nameof(converter));
            return ResolveElements(ref current, elements, value, converter, throwOnError);
        }

        /// <summary>
        /// Accesses an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to read from.</param>
        /// <param name="element">Element that should be accessed. <see langword="null"/> to access <paramref name="current"/> itself.</param>
        /// <returns>The accessed element.</returns>
        /// <exception cref="General.TcHmiException">Thrown for various error cases in native methods.</exception>
        protected abstract T ReadElement(T current, string element);

        /// <summary>
        /// Mutates an element of the specified <paramref name="current"/> object.
        /// </summary>
        /// <param name="current">Current root to write to.</param>
        /// <param name="element">Element that should be mutated. <see langword="null"/> to mutate <paramref name="current"/> itself.</param>
        /// <param name="value">Value that should be written.</param>
        /// <param name="converter">Converter to cast <paramref name="value"/>.</param>
        /// <returns>The mutated element.</returns>
        /// <exception cref="General.TcHmiException">Thrown for various error cases in native methods.</exception>
        protected abstract T WriteElement(T current, string element, object value, Converter converter);

        #endregion
    }
}
