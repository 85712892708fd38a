/*
 * LINQ-style helpers that filter out nulls, run an action on each item with or without a running
 * index, and find the position of the first match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;


public static class IEnumerableExtensions
{

    [DebuggerStepThrough]
    public static IEnumerable<T> WhereNonNull<T>(this IEnumerable<T> aEnumerable)
    {
        return aEnumerable.Where(item => item != null);
    }

    [DebuggerStepThrough]
    public static IEnumerable<T> ForEach<T>(this IEnumerable<T> aEnumerable, Action<T> aAction)
    {
        // The loop runs at once rather than lazily; returning the same sequence lets later calls
        // enumerate it again.
        foreach (var item in aEnumerable)
            aAction(item);
        return aEnumerable;
    }

    [DebuggerStepThrough]
    public static IEnumerable<T> ForEach<T>(this IEnumerable<T> aEnumerable, Action<T, int> aAction)
    {
        var i = 0;
        foreach (var item in aEnumerable)
        {
            aAction(item, i);
            i++;
        }
        return aEnumerable;
    }

    [DebuggerStepThrough]
    public static int IndexOf<T>(this IEnumerable<T> aEnumerable, Func<T, bool> aPredicate)
    {
        var i = 0;
        foreach (var el in aEnumerable)
        {
            if (aPredicate(el))
                return i;
            i++;
        }
        // The index is zero-based: for {5, 8, 8} with x == 8 the result is 1, and no match gives
        // -1.
        return -1;
    }
}
