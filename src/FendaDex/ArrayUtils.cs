/*
 * Comparer that never reports equality: equal keys compare as greater, so sorted collections
 * accept duplicate keys, though a lookup by key can never match.
 */
using System;
using System.Collections.Generic;

namespace FendaDex
{
    public static class ArrayUtils
    {
        public class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : IComparable
        {
            public int Compare(TKey x, TKey y)
            {
                int result = x.CompareTo(y);
                return result == 0 ? 1 : result;
            }
        }
    }
}
