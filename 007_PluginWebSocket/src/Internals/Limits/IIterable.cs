using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Limits;

/// <summary>
///   Defines the interface for an iterable entity.
/// </summary>
internal interface IIterable
{
#region Methods

   /// <summary>
   ///   Gets an enumerable over the values of the entity.
   /// </summary>
   /// <param name="advancer">
   ///   The function that advances from one value to the next.
   /// </param>
   /// <param name="reverse">
   ///   Specifies whether to iterate in reverse order.
   /// </param>
   /// <returns>
   ///   The enumerable.
   /// </returns>
   IEnumerable GetEnumerable(Func<object, object> advancer, bool reverse);

#endregion
}

/// <summary>
///   Defines the interface for an iterable entity.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal interface IIterable<T>
 : IIterable
{
#region Methods

   /// <summary>
   ///   Gets an enumerable over the values of the entity.
   /// </summary>
   /// <param name="advancer">
   ///   The function that advances from one value to the next.
   /// </param>
   /// <param name="reverse">
   ///   Specifies whether to iterate in reverse order.
   /// </param>
   /// <returns>
   ///   The enumerable.
   /// </returns>
   IEnumerable<T> GetEnumerable(Func<T, T> advancer, bool reverse);

#endregion
}
