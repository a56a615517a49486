namespace Internals.Limits;

/// <summary>
///   Defines the interface for a range.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal interface IRange<out T>
{
#region Properties

   /// <summary>
   ///   Gets the minimum of the range.
   /// </summary>
   T Minimum { get; }

   /// <summary>
   ///   Gets the maximum of the range.
   /// </summary>
   T Maximum { get; }

   /// <summary>
   ///   Gets the modes of the range.
   /// </summary>
   RangeModes RangeModes { get; }

#endregion
}
