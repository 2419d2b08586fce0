using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TemplateFiller
{
    /// <summary>
    /// A "list" entry, picked from its ListValues ("value,label;value,label").
    /// </summary>
    public class TemplatePickinEntry : TemplateEntry
    {
        [JsonIgnore]
        public IEnumerable<object> Choices => ((ListAdapter)Adapter).Values.Select(i => new { Name = i.Value, Value = i.Key }).ToList();
    }
}
