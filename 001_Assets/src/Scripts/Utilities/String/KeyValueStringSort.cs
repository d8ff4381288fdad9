/*
 * Sorts the array in place with a comparer that walks both keys side by side, weighing digit runs
 * as whole numbers and other characters with case folded, then breaks ties on the integer value.
 */
using System;
using System.Collections.Generic;

namespace EVRAFEN.Utilities.StringSort
{
    /// <summary>
    /// Sorts key/value pairs by their keys in natural order: case aside, and runs of digits by their value
    /// ("Sat-2" before "Sat-10"); equal keys keep the order of their values.
    /// </summary>
    public static class KeyValueStringSort
    {
        public static void Sort(KeyValuePair<string, int>[] keyValuePairs)
        {
            // Array.Sort is not stable, so the value tie-break is what fixes the order of pairs
            // with equal keys.
            Array.Sort(keyValuePairs, (a, b) =>
            {
                int order = Compare(a.Key, b.Key);
                return order != 0 ? order : a.Value.CompareTo(b.Value);
            });
        }

        private static int Compare(string a, string b)
        {
            if (a == null || b == null)
            {
                // A null key sorts before every string, and two nulls are equal.
                return a == null ? (b == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;

                    // Leading zeros are dropped, so "007" and "7" compare equal.
                    string digitsA = a.Substring(startA, i - startA).TrimStart('0');
                    string digitsB = b.Substring(startB, j - startB).TrimStart('0');
                    // A longer run of significant digits is the larger number ("10" against "2":
                    // length 2 beats 1), which needs no parsing and cannot overflow.
                    int order = digitsA.Length != digitsB.Length
                        ? digitsA.Length.CompareTo(digitsB.Length)
                        : string.CompareOrdinal(digitsA, digitsB);
                    if (order != 0)
                    {
                        return order;
                    }
                }
                else
                {
                    int order = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (order != 0)
                    {
                        return order;
                    }

                    i++;
                    j++;
                }
            }

            // When one key runs out, the one with characters left sorts after, so "Sat" comes
            // before "Sat-1".
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
