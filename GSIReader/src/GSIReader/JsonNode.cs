// Stands in for the node base of the CSGSI and Dota2GSI libraries (not served): a node reads its
// values from its own section of the posted JSON game state.
using Newtonsoft.Json.Linq;
using System;

namespace GSIReader
{
    /// <summary>
    /// An empty json gives an empty node, whose values all read as their defaults.
    /// </summary>
    public abstract class JsonNode
    {
        protected readonly JObject Json;

        protected JsonNode(string json)
        {
            Json = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        protected string Section(string key) => Json[key]?.ToString() ?? "";

        protected int Number(string key) => (int?)Json[key] ?? 0;

        /// <summary>
        /// Matches the game's text ("planted", "Submachine Gun") to the enum member, ignoring case
        /// and spaces; other text gives the first member (Undefined).
        /// </summary>
        protected T EnumValue<T>(string key) where T : struct => Enum.TryParse(((string)Json[key] ?? "").Replace(" ", ""), true, out T value) ? value : default(T);
    }
}
