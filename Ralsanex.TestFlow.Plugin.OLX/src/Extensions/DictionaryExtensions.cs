/*
 * Returns the value for a key, creating it with the factory and storing it only when the key is
 * missing, under a lock on the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
	public static class DictionaryExtensions
	{
		public static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, Func<TValue> factory)
		{
			TValue value;
			lock (items)
			{
				if(!items.TryGetValue(key, out value))
				{
					value = factory();
					items.Add(key, value);
				}
			}

			return value;
			
		}
	}
}
