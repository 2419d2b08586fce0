/*
 * A Json.NET converter that claims every type and reads any JSON value as the integer 0.
 */
using Newtonsoft.Json;
using System;

namespace ACSharedMemory.Models.Car
{
    public class IntegerConverter : JsonConverter
    {
        /// <summary>
        /// The reader, target type and existing value are all ignored, so a token such as "12" or
        /// 3.5 still comes back as 0.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return 0;
        }

        /// <summary>
        /// Returning true for any type means that wherever this converter is applied, it handles
        /// the value.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
