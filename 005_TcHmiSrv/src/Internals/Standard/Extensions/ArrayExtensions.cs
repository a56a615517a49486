/*
 * Copies a contiguous range of an array into a newly allocated array.
 */
namespace Internals.Standard.Extensions
{
    using System;

    internal static class ArrayExtensions
    {
        #region Methods

        /// <summary>
        /// Bounds aren't checked here; new and Array.Copy reject a range that doesn't fit. For
        /// example, index 2 and length 3 on a 6-element array copy elements 2, 3 and 4.
        /// </summary>
        public static T[] Slice<T>(this T[] array, int index, int length)
        {
            var result = new T[length];
            Array.Copy(array, index, result, 0, length);
            return result;
        }

        public static T[] Slice<T>(this T[] array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            
            // Takes everything from index to the end: index 4 of a 6-element array gives length 2,
            // and index equal to Length gives an empty array.
            return Slice(array, index, array.Length - index);
        }

        #endregion
    }
}
