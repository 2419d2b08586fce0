using System;

namespace WarThunder
{
    /// <summary>
    /// Names the JSON key a property is filled from by JsonConverter.Fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonDictAttribute : Attribute
    {
        public JsonDictAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
