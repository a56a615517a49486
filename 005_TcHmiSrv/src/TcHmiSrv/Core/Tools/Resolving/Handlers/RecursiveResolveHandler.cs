/*
 * Adapts a RecursiveResolver so that ResolveHandler's path walking reads and writes through it.
 * Each step returns a T, which becomes the base for the next element in the queue.
 */
using System;
using System.Collections.Generic;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.Resolving.Resolvers;

namespace TcHmiSrv.Core.Tools.Resolving.Handlers
{
    public class RecursiveResolveHandler<T> : ResolveHandler<T>
    {
        public RecursiveResolveHandler(RecursiveResolver<T> resolver)
        {
            this.Resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        public RecursiveResolver<T> Resolver { get; }

        protected override sealed T ReadElement(T current, string element)
        {
            return this.Resolver.ReadElementRecursive(current, element);
        }

        protected override sealed T WriteElement(T current, string element, object value, Converter converter)
        {
            converter.ThrowIfNull(nameof(converter));
            // The value is converted to T before the resolver sees it, and a converter result of
            // another type makes the cast throw.
            return this.Resolver.WriteElementRecursive(current, element, (T)converter.Invoke(value, typeof(T)));
        }

        /// <inheritdoc cref="WriteElements(ref T,Queue{string},object,Converter,bool)"/>
        public T WriteElements(ref T current, Queue<string> elements, T value, bool throwOnError)
        {
            // Performs the same write using ResolveHandler.DefaultConverter, since value is
            // already typed as T.
            return WriteElements(ref current, elements, value, ResolveHandler.DefaultConverter, throwOnError);
        }
    }
}
