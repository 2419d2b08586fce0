using System.Collections.Generic;
using Newtonsoft.Json;

namespace RREReader.QuickType
{
    /// <summary>
    /// The car and class names of the game's r3e-data.json, keyed by their id.
    /// </summary>
    public class R3EInfos
    {
        [JsonProperty("classes")]
        public Dictionary<string, Class> Classes { get; set; } = new Dictionary<string, Class>();

        [JsonProperty("cars")]
        public Dictionary<string, PurpleCar> Cars { get; set; } = new Dictionary<string, PurpleCar>();

        public static R3EInfos FromJson(string json) => JsonConvert.DeserializeObject<R3EInfos>(json);
    }
}
