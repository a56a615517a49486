using System;

namespace Internals.Limits;

/// <summary>
///   Specifies whether the bounds of a range are inclusive or exclusive.
/// </summary>
[Flags]
internal enum RangeModes
{
   /// <summary>
   ///   Minimum and maximum are inclusive.
   /// </summary>
   InclusiveMinMax = 0,

   /// <summary>
   ///   The minimum is exclusive.
   /// </summary>
   ExclusiveMinimum = 1,

   /// <summary>
   ///   The maximum is exclusive.
   /// </summary>
   ExclusiveMaximum = 2,

   /// <summary>
   ///   Minimum and maximum are exclusive.
   /// </summary>
   ExclusiveMinMax = 3
}
