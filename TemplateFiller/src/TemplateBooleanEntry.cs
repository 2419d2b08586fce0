using Newtonsoft.Json;

namespace TemplateFiller
{
    /// <summary>
    /// A "bool" entry, edited with a check box through its BoolAdapter.
    /// </summary>
    public class TemplateBooleanEntry : TemplateEntry
    {
        [JsonIgnore]
        public bool BoolValue { get => (bool)Adapter.Value; set => Adapter.Value = value; }
    }
}
