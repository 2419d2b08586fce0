using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TemplateFiller
{
    /// <summary>
    /// Reads an entry as the class its Type is edited with: TemplateBooleanEntry, TemplatePickinEntry or
    /// TemplateIntEntry, else TemplateEntry. Writing is left to the serializer.
    /// </summary>
    public class TemplateEntryConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(TemplateEntry).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var json = JObject.Load(reader);
            var type = (string)json["Type"];
            var entry = type == "bool" ? new TemplateBooleanEntry() : type == "list" ? new TemplatePickinEntry()
                : type == "int" || type?.StartsWith("pin") == true ? new TemplateIntEntry() : new TemplateEntry();
            serializer.Populate(json.CreateReader(), entry);
            return entry;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
