/*
 * Holds iRacing samples in three forms. A cache parses session info again only when its text or
 * update counter changes. A sample exposes telemetry, session data and decoded session flags as
 * named values. A storage shape keeps the raw session and telemetry text beside the parsed
 * session.
 */
using iRacingSDK;
using Newtonsoft.Json;
using GameReaderCommon;
using System.Collections.Generic;
using WoteverCommon.Extensions;

namespace IRacingReader
{
    public class BufferedDeserializer
    {

        private string oldsessionInfoString;
        private int oldsessionInfoUpdate;
        private SessionData oldsessionData;

        public SessionData DeserialiseSessionInfo(string sessionInfoString, int sessionInfoUpdate)
        {
            // A change in either input triggers parsing; otherwise the previous SessionData object
            // is returned as it is, so callers share it.
            if (sessionInfoString != oldsessionInfoString || sessionInfoUpdate != oldsessionInfoUpdate)
            {
                oldsessionInfoString = sessionInfoString;
                oldsessionInfoUpdate = sessionInfoUpdate;
                oldsessionData = DataFeed.DeserialiseSessionInfo(sessionInfoString, sessionInfoUpdate);
            }
            return oldsessionData;
        }
    }
    public class DataSampleEx : IExposable
    {

        public SessionData SessionData { get; set; }
        public Telemetry Telemetry { get; set; }

        [JsonIgnore]
        public Dictionary<string, object> SessionDataDict { get; set; }

        public IEnumerable<ExposableObject> GetValues()
        {
            
            yield return new ExposableObject("Telemetry", o => (o as DataSampleEx)?.Telemetry);
            // Two entries share the name "SessionData": this one gives the dictionary form, and
            // the next gives the typed object.
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionDataDict);
            yield return new ExposableObject("SessionData", o => (o as DataSampleEx)?.SessionData);
            // SessionFlags is read from telemetry as an int, with 0 when it is absent, and split
            // into per-flag values under Telemetry.SessionFlagsDetails.
            foreach (var value in ExposableObject.EnumerateEnum<SessionFlags>("Telemetry.SessionFlagsDetails", o => SafeConvert.ToInt32((o as DataSampleEx)?.Telemetry?.GetValueOrDefault("SessionFlags", default(int)))))
            {
                yield return value;
            }
        }
    }
    public class DataSampleStorage
    {
        public SessionData SessionData { get; set; }
        public int SessionDataInfoUpdate { get; set; }
        public string SessionDataRaw { get; set; }
        public string Telemetry { get; set; }
    }
}
