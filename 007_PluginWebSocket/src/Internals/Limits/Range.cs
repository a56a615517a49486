using System;
using System.Collections;
using System.Collections.Generic;

namespace Internals.Limits;

/// <summary>
///   A range of values between a minimum and a maximum; <see cref="RangeModes"/> tells whether the bounds belong to it.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal sealed class Range<T>(T minimum, T maximum, RangeModes rangeModes = RangeModes.InclusiveMinMax)
 : IRange<T>, IIterable<T>, IContainer<T>, ILimitable<T>
    where T : IComparable<T>
{
#region Properties

   public T Minimum { get; } = minimum;

   public T Maximum { get; } = maximum;

   public RangeModes RangeModes { get; } = rangeModes;

#endregion
#region Methods

   public bool IsInside(T value)
   {
      var minimum = value.CompareTo(Minimum);
      var maximum = value.CompareTo(Maximum);
      return (RangeModes.HasFlag(RangeModes.ExclusiveMinimum) ? minimum > 0 : minimum >= 0)
          && (RangeModes.HasFlag(RangeModes.ExclusiveMaximum) ? maximum < 0 : maximum <= 0);
   }

   public bool Contains(T value) => IsInside(value);

   /// <summary>
   ///   Enumerates the values of the range, from the minimum up or, when <paramref name="reverse"/> is set, from the maximum down, stepping with <paramref name="advancer"/>.
   /// </summary>
   public IEnumerable<T> GetEnumerable(Func<T, T> advancer, bool reverse = false)
   {
      advancer.ThrowIfNull();
      var value = reverse ? Maximum : Minimum;
      var end = reverse ? Minimum : Maximum;
      while (reverse ? value.CompareTo(end) >= 0 : value.CompareTo(end) <= 0)
      {
         if (IsInside(value)) yield return value;
         if (value.CompareTo(end) == 0) yield break;
         value = advancer(value);
      }
   }

   IEnumerable IIterable.GetEnumerable(Func<object, object> advancer, bool reverse) => GetEnumerable(value => (T)advancer(value!), reverse);

#endregion
}
