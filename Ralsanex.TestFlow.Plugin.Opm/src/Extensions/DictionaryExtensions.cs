/*
 * Two dictionary helpers: one returns a key's value, creating and storing it through a factory
 * when the key is absent; the other finds the first key that holds a given value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    internal static class DictionaryExtensions
    {
        internal static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, Func<TValue> factory)
        {
            // Locks on the dictionary object itself, so the lookup and the insert are atomic only
            // against other code that locks the same instance. The factory runs while the lock is
            // held.
            lock (items)
            {
                TValue retValue;
                if (!items.TryGetValue(key, out retValue))
                {
                    retValue = factory();
                    items.Add(key, retValue);
                }
                return retValue;
            }                       
        }
        public static TKey FindKeyByValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // Linear scan that returns the first match in the dictionary's enumeration order. When
            // nothing matches it returns default(TKey), which looks the same as a real default
            // key. Equals is called on each stored value, so a null value throws.
            foreach (var pair in dictionary.Where(p => p.Value.Equals(value)))
            {
                return pair.Key;
            }

            return default(TKey);
        }        
    }
}
