/*
 * Shuffle reorders a list in place using UnityEngine.Random; Copy returns a new List holding the
 * same elements in the same order.
 */
using System;
using System.Collections.Generic;

public static class IListExtensions 
{
    /// <summary>
    /// Shuffles the element order of the specified list.
    ///
    /// Time Complexity: O(N)
    ///
    /// </summary>
    public static void Shuffle<T>(this IList<T> ts) {
        var count = ts.Count;
        var last = count - 1;
            
        for (var i = 0; i < last; ++i) 
        {
            // The integer overload of Range excludes count, so each slot i swaps with a random
            // slot from i to the end (a Fisher–Yates shuffle); lists with zero or one item are
            // left as they are.
            var r = UnityEngine.Random.Range(i, count);
            var tmp = ts[i];
            ts[i] = ts[r];
            ts[r] = tmp;
        }
    }

    public static List<T> Copy<T>(this IList<T> ts)
    {
        List<T> resultList = new List<T>();
        foreach (T currentSpawn in ts)
        {
            resultList.Add(currentSpawn);
        }
        return resultList;
    }
}
