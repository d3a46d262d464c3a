/*
 * Returns the value stored under a key, and only when the key is absent calls the factory and
 * stores its result. Locking on the dictionary itself makes the lookup and the add one step for
 * every caller that also locks on it.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, Func<TValue> factory)
        {
            lock (items)
            {
                TValue value;
                if (!items.TryGetValue(key, out value))
                {
                    value = factory();
                    items.Add(key, value);
                }

                return value;
            }
        }
    }
}
