// Stands in for the iRacingSDK library's DataFeed: parses the game's session YAML (YamlDotNet).
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace iRacingSDK
{
    public static class DataFeed
    {
        static readonly IDeserializer yaml = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

        public static SessionData DeserialiseSessionInfo(string sessionInfoString, int sessionInfoUpdate)
        {
            var data = yaml.Deserialize<SessionData>(sessionInfoString) ?? new SessionData();
            data.Raw = sessionInfoString;
            data.InfoUpdate = sessionInfoUpdate;
            data.Dictionnary = yaml.Deserialize<Dictionary<object, object>>(sessionInfoString) ?? new Dictionary<object, object>();
            return data;
        }
    }
}
