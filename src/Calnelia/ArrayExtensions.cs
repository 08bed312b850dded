/*
 * Extension helpers for arrays and lists: Fill repeats a pattern across a whole array, and
 * CheckNull reports whether any element is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calnelia
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Copies the pattern once, then doubles the filled prefix by copying it onto itself, and
        /// tops up the rest. For length 10 with {1,2,3}: 3 filled, then 6, then 4 more copied from
        /// the start, giving 1,2,3,1,2,3,1,2,3,1. A pattern longer than the array throws.
        /// </summary>
        public static void Fill<T>(this T[] destinationArray, params T[] value)
        {
            if (destinationArray == null)
            {
                throw new ArgumentNullException("destinationArray");
            }

            if (value.Length > destinationArray.Length)
            {
                throw new ArgumentException("Length of value array must not be more than length of destination");
            }

            // set the initial array value
            Array.Copy(value, destinationArray, value.Length);

            int arrayToFillHalfLength = value.Length;
            int copyLength;

            while ((copyLength = arrayToFillHalfLength << 1) < destinationArray.Length)
            {
                Array.Copy(destinationArray, 0, destinationArray, arrayToFillHalfLength, arrayToFillHalfLength);
                arrayToFillHalfLength = copyLength;
            }

            Array.Copy(destinationArray, 0, destinationArray, arrayToFillHalfLength, destinationArray.Length - arrayToFillHalfLength);
        }


#pragma warning disable 219

        /// <summary>
        /// Returns true on the first null element, and false when there is none or the array is
        /// empty.
        /// </summary>
        public static bool CheckNull<T>(this T[] container)
        {
            for (int i = 0; i < container.Length; i++)
            {
                T member = container[i];
                if (member == null)
                    return true;
            }

            return false;
        }

        public static bool CheckNull<T>(this List<T> container)
        {
            for (int i = 0; i < container.Count; i++)
            {
                T member = container[i];
                if (member == null)
                    return true;
            }

            return false;
        }
#pragma warning restore 219
    }
}
