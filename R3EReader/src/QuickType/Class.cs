/*
 * One class entry of r3e-data.json; only its name is read.
 */
using Newtonsoft.Json;

namespace RREReader.QuickType
{
    public class Class
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}
