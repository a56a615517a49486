namespace Internals.Limits;

/// <summary>
///   Defines the interface for a container of values.
/// </summary>
/// <typeparam name="T">
///   The type of value.
/// </typeparam>
internal interface IContainer<in T>
{
#region Methods

   /// <summary>
   ///   Checks whether the container contains the specified value or not.
   /// </summary>
   /// <param name="value">
   ///   The value to check.
   /// </param>
   /// <returns>
   ///   <c>true</c>, if the value is contained, <c>false</c> otherwise.
   /// </returns>
   bool Contains(T value);

#endregion
}
