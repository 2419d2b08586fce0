using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace WarThunder
{
    public static class JsonConverter
    {
        /// <summary>
        /// Sets each property of target marked [JsonDict(key)] from the value of that key, when
        /// values holds it.
        /// </summary>
        public static void Fill(object target, IDictionary<string, JToken> values)
        {
            if (values == null)
                return;
            foreach (var property in target.GetType().GetProperties())
            {
                var key = property.GetCustomAttribute<JsonDictAttribute>()?.Key;
                if (key != null && values.TryGetValue(key, out var value))
                    property.SetValue(target, value.ToObject(property.PropertyType));
            }
        }
    }
}
