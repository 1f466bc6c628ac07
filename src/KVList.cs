/*
 * Keeps key/value pairs in a List, so keys may repeat and order is kept; lookups scan every pair
 * in order, comparing keys with Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class KVList<T1, T2> : List<KeyValuePair<T1, T2>>
{
    public void Add(T1 key, T2 value)
    {
        Add(new KeyValuePair<T1, T2>(key, value));
    }

    public void Add(IEnumerable<KeyValuePair<T1, T2>> kve)
    {
        foreach (var kv in kve)
            Add(kv);
    }

    public IEnumerable<T2> matchingValues(T1 index)
    {
        foreach (var kv in this)
            if (kv.Key.Equals(index))
                yield return kv.Value;
    }

    /// <summary>
    /// Gives default(T2) when no key matches.
    /// </summary>
    public T2 firstMatchingValue(T1 index)
    {
        return matchingValues(index).FirstOrDefault();
    }
}
