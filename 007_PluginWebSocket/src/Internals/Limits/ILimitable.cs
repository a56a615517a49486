namespace Internals.Limits;

/// <summary>
///   Defines the interface for a limitable entity.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal interface ILimitable<in T>
{
#region Methods

   /// <summary>
   ///   Checks whether the specified value is inside the limits or not.
   /// </summary>
   /// <param name="value">
   ///   The value to check.
   /// </param>
   /// <returns>
   ///   <c>true</c>, if the value is inside, <c>false</c> otherwise.
   /// </returns>
   bool IsInside(T value);

#endregion
}
