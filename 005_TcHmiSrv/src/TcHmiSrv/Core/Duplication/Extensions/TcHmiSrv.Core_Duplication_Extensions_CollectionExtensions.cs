/*
 * Appends to target a deep copy of each source element, calling DeepCopy on non-null elements and
 * adding default for null ones. Existing target contents are kept, and both arguments pass
 * ThrowIfNull first.
 */
using System.Collections.Generic;

namespace TcHmiSrv.Core.Duplication.Extensions
{
    static class CollectionExtensions
    {
        public static void DeepCopy<T>(this ICollection<T> source, ICollection<T> target)
            where T : IDeepCopyable<T>
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(source, nameof(source));
            ArgumentNullExceptionExtensions.ThrowIfNull(target, nameof(target));

            foreach (T value in source)
            {
                target.Add(value != null ? value.DeepCopy() : default(T));
            }
        }
    }
}
