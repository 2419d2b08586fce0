using System;
using System.Collections.Generic;

namespace WoteverCommon.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value under key, adding the factory's value first when the key is missing;
        /// lockDictionary makes the look-up and add one step for callers on several threads.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory, bool lockDictionary)
        {
            if (!lockDictionary)
                return dictionary.TryGetValue(key, out var value) ? value : (dictionary[key] = factory());
            lock (dictionary)
                return dictionary.TryGetValue(key, out var value) ? value : (dictionary[key] = factory());
        }
    }
}
