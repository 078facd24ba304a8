/*
 * Shuffles a list in place from the end backwards, swapping each slot with a randomly chosen slot
 * at or before it; lists of zero or one items are left unchanged.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    public static class RandomizeHelper
    {
        public static void Shuffle<T>(this IList<T> list, Random rnd)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rnd.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
