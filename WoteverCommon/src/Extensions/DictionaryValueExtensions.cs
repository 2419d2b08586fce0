using System.Collections.Generic;

namespace WoteverCommon.Extensions
{
    public static class DictionaryValueExtensions
    {
        /// <summary>
        /// The value under key, or def when the key is missing or null.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue def = default(TValue))
        {
            return key != null && dictionary.TryGetValue(key, out var value) ? value : def;
        }
    }
}
