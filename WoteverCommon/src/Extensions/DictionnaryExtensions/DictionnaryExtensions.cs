using System;
using System.Collections.Generic;

namespace WoteverCommon.Extensions.DictionnaryExtensions
{
    public static class DictionnaryExtensions
    {
        /// <summary>
        /// Returns the value under key, adding the factory's value first when the key is missing.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            return dictionary.GetOrAdd(key, factory, false);
        }
    }
}
