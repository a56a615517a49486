namespace Internals.Synchronization;

/// <summary>
///   Defines the interface for a value that is slow to obtain.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal interface ISlow<out T>
{
#region Properties

   /// <summary>
   ///   Gets the value.
   /// </summary>
   T Value { get; }

#endregion
}
