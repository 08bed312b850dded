/*
 * Shuffles an array or list in place with a Fisher–Yates pass. The array overload copies into a
 * list, shuffles that list, then replaces the caller's reference with a new array.
 */
using System;
using System.Collections.Generic;

namespace Calnelia
{
    public static class Arrayx
    {
        public static void shuffleArray<T>(ref T[] arrayToShuffle)
        {
            List<T> shuffledArray = new List<T>(arrayToShuffle);
            shuffleArray(ref shuffledArray);
            arrayToShuffle = shuffledArray.ToArray();
        }

        public static void shuffleArray<T>(ref List<T> arrayToShuffle)
        {
            // Each step swaps slot i with a random slot from i to the end. Range's integer upper
            // bound is exclusive, so with 4 items and i = 1, j is 0..2 and the partner is index
            // 1..3.
            for (int i = 0; i < arrayToShuffle.Count - 1; ++i)
            {
                int j = UnityEngine.Random.Range(0, arrayToShuffle.Count - i);

                T t = arrayToShuffle[i];
                arrayToShuffle[i] = arrayToShuffle[i + j];
                arrayToShuffle[i + j] = t;
            }
        }
    }
}
