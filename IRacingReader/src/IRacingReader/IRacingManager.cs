/*
 * Adapts live samples from the iRacingSDK event feed to the GameManagerBase data model. The
 * constructor subscribes IRacing_NewData, which keeps the latest sample and its arrival time.
 * IsGameRunning treats the feed as alive only while a sample arrived in the last two seconds.
 * GetNewRawData wraps that sample and flattens its session data into dotted string keys, cached
 * until the session dictionary object is replaced. PreParseData fills derived traction-control
 * keys, records newly seen keys to JSON sample files every five seconds, and feeds the car's lap
 * position to the CoordinatesCreator behind the track map. The GD_ methods read single values from
 * the current sample, and Serialize and DeSerialize turn a sample into storable JSON and back.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using ICarsReader;
using iRacingSDK;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using WoteverCommon;
using WoteverCommon.Extensions;

namespace IRacingReader
{
    public class IRacingManager : GameManagerBase<DataSampleEx, IDisposable, DataSampleStorage>
    {
        private bool checkingSample;
        private DataSample lastData;
        /// <summary>
        /// Set to DateTime.Now for each accepted sample; IsGameRunning compares it against a two
        /// second window.
        /// </summary>
        private DateTime lastDataDate;
        /// <summary>
        /// UpdateSampleData runs at most once per five seconds measured from this time;
        /// IsGameRunning resets it to MinValue so the first check after the feed resumes runs at
        /// once.
        /// </summary>
        private DateTime lastSampleIntegrityCheck;
        /// <summary>
        /// Every telemetry key seen so far with one example value, loaded from and written back to
        /// SampleTelemetry.json; GetDataSample builds its template telemetry from it, and
        /// UpdateSampleData locks it while adding keys.
        /// </summary>
        private Dictionary<string, object> sampletelemetry;
        /// <summary>
        /// Same as sampletelemetry but for flattened dotted session data keys, backed by
        /// SampleSessionData.json.
        /// </summary>
        private Dictionary<string, object> samplesessiondata;
        /// <summary>
        /// CarLeftRight spotter codes; GD_SpotterCarLeft and GD_SpotterCarRight each match the raw
        /// value against a subset of them.
        /// </summary>
        private const int irsdk_LROff = 0;
        private const int irsdk_LRClear = 1;
        private const int irsdk_LRCarLeft = 2;
        private const int irsdk_LRCarRight = 3;
        private const int irsdk_LRCarLeftRight = 4;
        private const int irsdk_LR2CarsLeft = 5;
        private const int irsdk_LR2CarsRight = 6;
        /// <summary>
        /// Session dictionary object that oldVars was built from, compared by reference in
        /// GetNewRawData to know when to flatten again.
        /// </summary>
        private Dictionary<object, object> oldSessionDataDict;
        /// <summary>
        /// Flattened form of oldSessionDataDict, reused for every sample until the session
        /// dictionary object changes.
        /// </summary>
        private Dictionary<string, object> oldVars;
        private TimeSpan? Sector1;
        private TimeSpan? Sector2;

        protected override double GD_Handbrake()
        {
            // Read through GetTValue, so a missing key gives 0; the fraction is scaled to percent,
            // so 0.25 becomes 25.
            return GetTValue(NewData.Raw.Telemetry, "HandbrakeRaw") * 100;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            // Only text ending in " km" is parsed, with the invariant culture, so "5.89 km" gives
            // 5890; any other suffix or unparsable number falls through to 0.
            string lengthText = data.GameNewData.Raw.SessionData.WeekendInfo.TrackLength;
            if (lengthText.EndsWith(" km") == true)
            {
                double d = 0;
                if (double.TryParse(lengthText.Replace(" km", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) == true)
                    return d * 1000;
            }

            return 0;
        }
        public double extractValue(string text)
        {
            double d;
            // Parses the first space-separated token with the current culture; null becomes an
            // empty string, and a failed parse leaves d at 0, so "5 (TC)" gives 5 and null gives
            // 0.
            double.TryParse((text ?? "").Split(' ').First(), out d);
            return d;

        }
        protected override bool IsGameInMenus()
        {
            // Replay playback is reported to the base class as being in menus.
            return NewData.Raw.Telemetry.IsReplayPlaying;
        }

        public override double GD_OrientationPitch()
        {
            // Radians become degrees, and pitch and yaw are negated while roll is not, so a pitch
            // of 0.1 rad is reported as about -5.73 degrees.
            return -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Pitch);
        }

        public override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Roll);
        }

        public override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(data.GameNewData.Raw.Telemetry.Yaw);
        }
        /// <summary>
        /// Parses raw session info text back into SessionData during DeSerialize.
        /// </summary>
        private BufferedDeserializer BufferedDeserializer = new BufferedDeserializer();
        /// <summary>
        /// Live coordinate builder: PreParseData adds a point per sample, IsGameRunning clears it
        /// when the feed goes stale, and its reference data is handed to resolvers from
        /// GetMapResolver.
        /// </summary>
        private CoordinatesCreator cc = new CoordinatesCreator();
        /// <summary>
        /// Fallback reference data for GetMapResolver when cc has not produced any.
        /// </summary>
        private IracingDataRecord emptyRecord = new IracingDataRecord();
        /// <summary>
        /// Telemetry property types by name, used by DeSerialize to restore float, int and enum
        /// values that come back from JSON as other numeric types.
        /// </summary>
        private Dictionary<string, PropertyInfo> props = typeof(Telemetry).GetProperties().ToDictionary(i => i.Name);
        /// <summary>
        /// Ten nullable slots; GD_Sector1Time and GD_Sector2Time return indexes 0 and 1.
        /// </summary>
        private TimeSpan?[] Splits = new TimeSpan?[10];

        public IRacingManager()
        {
            // Listening starts and the handler is attached as soon as the manager is built; Exit
            // stops listening and detaches the handler.
            iRacing.StartListening();
            iRacing.NewData += IRacing_NewData;

            // When a sample file is absent or reads as null, an empty dictionary is used instead,
            // so UpdateSampleData and GetDataSample can rely on a non-null dictionary and a lock
            // target.
            if (File.Exists("PluginsData\\IRacing\\SampleTelemetry.json"))
                sampletelemetry = JsonExtensions.FromJsonFile<Dictionary<string, object>>("PluginsData\\IRacing\\SampleTelemetry.json");
            if (sampletelemetry == null)
                sampletelemetry = new Dictionary<string, object>();

            if (File.Exists("PluginsData\\IRacing\\SampleSessionData.json"))
                samplesessiondata = JsonExtensions.FromJsonFile<Dictionary<string, object>>("PluginsData\\IRacing\\SampleSessionData.json");
            if (samplesessiondata == null)
                samplesessiondata = new Dictionary<string, object>();
        }

        public override bool DiscardCurrentMap
        {
            set
            {
                // Write-only: the flag is forwarded to the live coordinate builder, which decides
                // what to do with the current lap.
                cc.DiscardCurrentLap = value;
            }
        }

        /// <summary>
        /// 0 gives "N", -1 gives "R", and any other value its own digits, so 3 gives "3" and -2
        /// gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }

        public override void Exit()
        {
            // Failures while stopping are swallowed so the handler is always detached.
            try
            {
                iRacing.StopListening();
            }
            catch { }
            iRacing.NewData -= IRacing_NewData;
        }

        /// <summary>
        /// Builds a template sample for browsing the available fields: session data comes from
        /// embedded JSON, the CarSetup chain is created empty so setup dial lookups in PreParseData
        /// find objects, telemetry holds every recorded key with its example value, and session
        /// keys map to null.
        /// </summary>
        public override DataSampleEx GetDataSample()
        {
            SessionData sd = JsonConvert.DeserializeObject<SessionData>(ICarsReader.Properties.Resources.IRacingSessionData);
            sd.CarSetup = new _CarSetup() { Chassis = new _Chassis() { InCarDials = new _InCarDials() } };
            Telemetry t = new Telemetry();
            foreach (KeyValuePair<string, object> kv in sampletelemetry)
            {
                System.Type tt = kv.Value.GetType();
                t.Add(kv.Key, kv.Value);
            }

            return new DataSampleEx() { SessionData = sd, Telemetry = t, SessionDataDict = samplesessiondata.ToDictionary(i => i.Key, i => (object)null) };
        }

        public override MapResolver GetMapResolver()
        {
            // Returns a separate CoordinatesCreator that shares only the reference data, falling
            // back to emptyRecord while cc has none.
            return new CoordinatesCreator() { ReferenceData = cc.ReferenceData ?? emptyRecord };
        }

        public override bool IsGameInRace()
        {
            return true;
        }
        public override double[] ToAbsoluteCoordinates(double[] source)
        {
            // Only the first element is used; GD_CarCoordinates and the opponent coordinates put
            // the lap distance fraction there and zeros elsewhere.
            return cc.GetCoordinates(source[0]);
        }

        /// <summary>
        /// Reverses Serialize. Each stored property except $type is unwrapped by ReadStoredValue,
        /// then coerced to the matching Telemetry property type: float properties use
        /// Convert.ToSingle and drop array values, int and enum properties use Convert.ToInt32, and
        /// anything else is kept as read. For example a stored Gear of 3 comes back as a long and
        /// is added as int 3.
        /// </summary>
        protected override DataSampleEx DeSerialize(ref DataSampleStorage value)
        {
            JObject stored = JObject.Parse(value.Telemetry);
            Dictionary<string, object> vars = new Dictionary<string, object>();
            foreach (JProperty p in stored.Properties())
            {
                if (p.Name == "$type")
                    continue;
                vars[p.Name] = ReadStoredValue(p.Value);
            }
            Telemetry t = new Telemetry();
            foreach (KeyValuePair<string, object> kv in vars)
            {
                PropertyInfo pi = null;
                props.TryGetValue(kv.Key, out pi);
                if (pi != null && pi.PropertyType == typeof(float))
                {
                    if (kv.Value?.GetType().IsArray != true)
                        t.Add(kv.Key, Convert.ToSingle(kv.Value));
                }
                else if (pi != null && pi.PropertyType == typeof(int))
                {
                    t.Add(kv.Key, Convert.ToInt32(kv.Value));
                }
                else if (pi != null && pi.PropertyType.IsEnum == true)
                {
                    t.Add(kv.Key, Convert.ToInt32(kv.Value));
                }
                else
                    t.Add(kv.Key, kv.Value);
            }
            // When the raw session text is empty, it and the InfoUpdate value are first copied
            // from the SessionData object so the storage can be parsed the same way.
            if (value.SessionDataRaw == null)
            {
                value.SessionDataInfoUpdate = value.SessionData.InfoUpdate;
                value.SessionDataRaw = value.SessionData.Raw;
            }
            // Session data is always parsed again from the raw text, then flattened with
            // ExtractVars into the dotted-key dictionary.
            value.SessionData = BufferedDeserializer.DeserialiseSessionInfo(value.SessionDataRaw, value.SessionDataInfoUpdate);
            var sessionDataDict = ExtractVars(value.SessionData.Dictionnary, new string[0], null);
            return new DataSampleEx() { SessionData = value.SessionData, Telemetry = t, SessionDataDict = sessionDataDict };
        }

        /// <summary>
        /// Serialize writes typed arrays as an object with $type and $values. When $type names an
        /// array whose element type is primitive, enum or string, a typed array is rebuilt from
        /// $values; otherwise the JObject is returned as is. Type.GetType with false returns null
        /// for an unknown name rather than throwing. Plain values are unwrapped to their CLR value,
        /// and other tokens are returned unchanged.
        /// </summary>
        private static object ReadStoredValue(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                JToken typeName = obj["$type"];
                JToken values = obj["$values"];
                if (typeName != null && typeName.Type == JTokenType.String && values != null)
                {
                    System.Type type = System.Type.GetType((string)typeName, false);
                    System.Type element = type != null && type.IsArray ? type.GetElementType() : null;
                    if (element != null && (element.IsPrimitive || element.IsEnum || element == typeof(string)))
                        return values.ToObject(type);
                }
                return obj;
            }
            JValue jv = token as JValue;
            if (jv != null)
                return jv.Value;
            return token;
        }

        /// <summary>
        /// Recursively flattens nested Dictionary&lt;object, object&gt; values into dotted keys,
        /// keeping only string leaves; other leaf types are skipped. For example WeekendInfo →
        /// TrackName → "X" becomes "WeekendInfo.TrackName" = "X". All levels write into the same
        /// res, and Add throws if two paths produce the same dotted key.
        /// </summary>
        private static Dictionary<string, object> ExtractVars(Dictionary<object, object> source, IEnumerable<string> Nameparts, Dictionary<string, object> res = null)
        {
            res = res ?? new Dictionary<string, object>();
            foreach (var entry in source)
            {
                var dict = entry.Value as Dictionary<object, object>;
                if (dict != null)
                {
                    // Concat yields a new sequence, so sibling entries keep their own prefix.
                    ExtractVars(dict, Nameparts.Concat(new string[] { entry.Key.ToString() }), res);
                    continue;
                }
                if (entry.Value is string)
                    res.Add(string.Join(".", Nameparts.Concat(new string[] { entry.Key.ToString() })), entry.Value);
            }
            return res;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        protected override int GD_ABSLevel()
        {
            // A car without the dcABS key reports level 0.
            if (NewData.Raw.Telemetry.ContainsKey("dcABS") == false)
                return 0;
            return (int)NewData.Raw.Telemetry.dcABS;
        }

        protected override double GD_AirTemperature()
        {
            double d = 0;
            // Falls back to 0 when AirTemp is absent.
            if (NewData.Raw.Telemetry.ContainsKey("AirTemp") == true)
                d = Convert.ToDouble(NewData.Raw.Telemetry["AirTemp"]);
            return d;
        }

        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapBestLapTime);
        }

        protected override double GD_Brake()
        {
            // Brake fraction scaled to percent, 0.5 giving 50.
            return NewData.Raw.Telemetry.Brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // Only the dcBrakeBias telemetry key is used; without it the result is 0.0.
            if (NewData.Raw.Telemetry.ContainsKey("dcBrakeBias") == true)
                return Convert.ToDouble(NewData.Raw.Telemetry["dcBrakeBias"]);
            if (NewData.Raw.SessionData.Dictionnary.ContainsKey("CarSetup.Chassis.Front.BrakeBias") == true)
            { }
            return 0.0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        protected override double[] GD_CarCoordinates()
        {
            // The lap distance fraction goes in the first slot; ToAbsoluteCoordinates turns it
            // into a map position.
            return new double[] { Convert.ToDouble(NewData.Raw.Telemetry["LapDistPct"]), 0, 0 };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }
        protected override string GD_CarModel()
        {
            // Looks up the driver entry whose CarIdx equals PlayerCarIdx; null when no entry
            // matches.
            return NewData.Raw.SessionData.DriverInfo.Drivers.FirstOrDefault(i => i.CarIdx == Convert.ToInt32(NewData.Raw.Telemetry["PlayerCarIdx"]))?.CarScreenName;
        }

        protected override double GD_Clutch()
        {
            // The raw clutch value is inverted onto 0 to 100, so raw 1.0 gives 0 and raw 0.25
            // gives 75.
            return 100f - NewData.Raw.Telemetry.Clutch * 100f;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.Telemetry.LapCompleted;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapCurrentLapTime);
        }
        protected override int GD_CurrentSectorIndex()
        {
            // The zero-based sector becomes one-based and never drops below 1: sector 0 gives 1, 2
            // gives 3, and -1 gives 1.
            return Math.Max(1, NewData.Raw.Telemetry.RaceLapSector.Sector + 1);
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        protected override double? GD_DeltaToSessionBest()
        {
            // The session best delta is used while its OK flag is set; otherwise the delta to the
            // optimal lap is returned.
            if (NewData.Raw.Telemetry.LapDeltaToSessionBestLap_OK)
                return NewData.Raw.Telemetry.LapDeltaToSessionBestLap;
            return NewData.Raw.Telemetry.LapDeltaToOptimalLap;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            // DRS_Status is parsed from its text form; 0 or 1 gives 0 and 2 or more gives 1. A
            // missing or non-numeric value gives 0.
            if (NewData.Raw.Telemetry.ContainsKey("DRS_Status") == true)
            {
                int i = 0;
                if (int.TryParse((NewData.Raw.Telemetry["DRS_Status"] ?? "").ToString(), out i))
                {
                    if (i <= 1)
                        return 0;
                    return 1;
                }
            }
            return 0;

        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            // Same parse as GD_DRSAvailable with a higher threshold, so status 2 counts as
            // available but not enabled and 3 or more counts as both.
            if (NewData.Raw.Telemetry.ContainsKey("DRS_Status") == true)
            {
                int i = 0;
                if (int.TryParse((NewData.Raw.Telemetry["DRS_Status"] ?? "").ToString(), out i))
                {
                    if (i <= 2)
                        return 0;
                    return 1;
                }
            }
            return 0;
        }

        protected override double GD_OilPressure()
        {
            return NewData.Raw.Telemetry.OilPress;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.Telemetry.OilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Telemetry.WaterTemp;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        protected override int GD_Flag_Black()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Black) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_Flag_Blue()
        {
            // Blue is reported only while Green is not set, so Green plus Blue gives 0.
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Green) ? 0 :
                   data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Blue) ? 1 : 0;
        }

        protected override int GD_Flag_Checkered()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Checkered) ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Green) ? 1 : 0;
        }

        protected override int GD_Flag_White()
        {
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.White) ? 1 : 0;
        }

        protected override int GD_Flag_Yellow()
        {
            // Any of the four yellow or caution flags, steady or waving, gives 1.
            return data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Yellow)|| 
                data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.YellowWaving) || 
                data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.Caution) || 
                data.GameNewData.Raw.Telemetry.SessionFlags.HasFlag(SessionFlags.CautionWaving) ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.Telemetry.FuelLevel;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Telemetry.Throttle * 100;
        }

        protected override string GD_Gear()
        {
            return GetGear(Convert.ToInt32(NewData.Raw.Telemetry["Gear"]));
        }

        protected override int GD_IsInPit()
        {
            // Both pit indicators come from the same OnPitRoad value, so they always agree.
            return NewData.Raw.Telemetry.OnPitRoad ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.Telemetry.OnPitRoad ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Telemetry.LapLastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            // Tank size is derived from fuel and fill fraction, so 20 at 0.25 gives 80; a zero or
            // negative fraction returns 0 instead of dividing.
            if (NewData.Raw.Telemetry.FuelLevelPct > 0)
                return NewData.Raw.Telemetry.FuelLevel / NewData.Raw.Telemetry.FuelLevelPct;
            return 0;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.SessionData.DriverInfo.DriverCarRedLine;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        public override bool IsSpectating()
        {
            // The player counts as spectating when their own car index has no live telemetry data.
            return NewData.Raw.Telemetry.HasData(Convert.ToInt32(NewData.Raw.Telemetry["PlayerCarIdx"])) == false;
        }

        /// <summary>
        /// The current session is found by SessionNum, else the last listed session. Spectators and
        /// pace cars are skipped, and a driver is listed when their car has live data or a results
        /// entry. Position and best lap come from the results, 0 when absent; coordinates are null
        /// while the car's lap distance fraction is negative; CurrentLap is completed laps plus
        /// one. Sector times are always null.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> list = new List<Opponent>();
            var session = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(i => i.SessionNum == NewData.Raw.Telemetry.SessionNum) ?? NewData.Raw.SessionData.SessionInfo.Sessions.LastOrDefault();
            foreach (var driver in NewData.Raw.SessionData.DriverInfo.Drivers.Where(i => i.IsSpectator <= 0 && i.CarIsPaceCar <= 0))
            {
                var lastResult = session?.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx);
                if (NewData.Raw.Telemetry.HasData((int)driver.CarIdx) ||lastResult!=null)
                {
                    Opponent opp = new Opponent()
                    {
                        CarName = driver.CarScreenName,
                        CarClass = driver.CarClassShortName,
                        IsPlayer = driver.CarIdx == Convert.ToInt32(NewData.Raw.Telemetry["PlayerCarIdx"]),
                        Coordinates = NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx] < 0 ? null : new double[] { NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx], 0, 0 },
                        Name = driver.UserName,
                        CarNumber = driver.CarNumber,
                        Position = (int)(session?.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx)?.Position ?? 0),
                        BestLapTime = TimeSpan.FromSeconds(session?.ResultsPositions?.FirstOrDefault(j => j.CarIdx == driver.CarIdx)?.FastestTime ?? 0),
                        IsCarInPit = NewData.Raw.Telemetry.CarIdxOnPitRoad[driver.CarIdx],
                        IsCarInPitLane = NewData.Raw.Telemetry.CarIdxOnPitRoad[driver.CarIdx],
                        IsConnected = NewData.Raw.Telemetry.HasData((int)driver.CarIdx),
                        CurrentLap = NewData.Raw.Telemetry.CarIdxLapCompleted[driver.CarIdx] + 1,
                        TrackPositionPercent = NewData.Raw.Telemetry.CarIdxLapDistPct[driver.CarIdx],
                        LastLapTime = TimeSpan.FromSeconds(lastResult?.LastTime ?? 0),
                        BestLapSector1=null,
                        BestLapSector2=null,
                        BestLapSector3=null,
                        LastLapSector1      =null,
                        LastLapSector2      =null,
                        LastLapSector3      =null,
                        IRacing_IRating =driver.IRating
                    };
                    list.Add(opp);
                }
            }
            return list;
        }

        public override int? GD_SpotterCarLeft()
        {
            // The raw value is read as float, so a missing key gives 0 and matches no code; left
            // is reported for CarLeft, CarLeftRight and 2CarsLeft.
            return ((double)GetTValue(NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarLeft, irsdk_LRCarLeftRight, irsdk_LR2CarsLeft) ? 1 : 0;
        }

        public override int? GD_SpotterCarRight()
        {
            // Right is reported for CarRight, CarLeftRight and 2CarsRight, so CarLeftRight sets
            // both sides.
            return ((double)GetTValue(NewData.Raw.Telemetry, "CarLeftRight")).In(irsdk_LRCarRight, irsdk_LRCarLeftRight, irsdk_LR2CarsRight) ? 1 : 0;
        }

        protected override int GD_PitLimiterOn()
        {
            // The limiter state is taken from the PitSpeedLimiter bit of the engine warnings.
            return NewData.Raw.Telemetry.EngineWarnings.HasFlag(iRacingSDK.EngineWarnings.PitSpeedLimiter) ? 1 : 0;
        }

        protected override int GD_Position()
        {
            return (int)NewData.Raw.Telemetry["PlayerCarPosition"];
        }

        protected override double GD_RoadTemperature()
        {
            double d = 0;
            // Uses TrackTempCrew and falls back to 0 when that key is absent.
            if (NewData.Raw.Telemetry.ContainsKey("TrackTempCrew") == true)
                d = Convert.ToDouble(NewData.Raw.Telemetry["TrackTempCrew"]);
            return d;
        }

        protected override double GD_Rpms()
        {
            // The int cast truncates, so 6543.9 gives 6543.
            return (int)NewData.Raw.Telemetry.RPM;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.Telemetry.SessionTimeRemain);
        }

        protected override string GD_SessionTypeName()
        {
            // Session type of the session matching SessionNum, falling back to the weekend event
            // type when none matches.
            var CurrentSession = NewData.Raw.SessionData.SessionInfo.Sessions.FirstOrDefault(s => s.SessionNum == NewData.Raw.Telemetry.SessionNum);
            return CurrentSession != null ? CurrentSession.SessionType : NewData.Raw.SessionData.WeekendInfo.EventType;
        }

        protected override double GD_SpeedKmh()
        {
            // Multiplies by 3.6, the factor from metres per second to km/h, so 10 gives 36.
            return NewData.Raw.Telemetry.Speed * 3.6f;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;

        }

        protected override int GD_TCLevel()
        {
            // A car without the dcTractionControl key reports level 0.
            if (NewData.Raw.Telemetry.ContainsKey("dcTractionControl") == false)
                return 0;
            return (int)NewData.Raw.Telemetry.dcTractionControl;
        }

        protected override int GD_TotalLaps()
        { 
            int i = 0;
            // SessionLaps is text looked up by SessionNum as a list index; when it does not parse
            // as a number, RaceLaps is returned instead.
            if (int.TryParse(NewData.Raw.SessionData.SessionInfo.Sessions[NewData.Raw.Telemetry.SessionNum].SessionLaps, out i) == true)
                return i;
            return NewData.Raw.Telemetry.RaceLaps;
        }

        protected override string GD_TrackConfig()
        {
            return NewData.Raw.SessionData.WeekendInfo.TrackConfigName;
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.SessionData.WeekendInfo.TrackName;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // The four plain tyre temperatures use the middle CM channel, the same as the Middle
            // variants.
            return NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearRight()
        {

            return NewData.Raw.Telemetry.RRtempCM;
        }
        /// <summary>
        /// Left-side tyres take inner from CR and outer from CL; right-side tyres mirror this,
        /// taking inner from CL and outer from CR.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.Telemetry.LFtempCR;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.Telemetry.LFtempCM;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.Telemetry.LFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.Telemetry.RFtempCL;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.Telemetry.RFtempCM;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.Telemetry.RFtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.Telemetry.LRtempCR;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.Telemetry.LRtempCM;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.Telemetry.LRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.Telemetry.RRtempCL;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.Telemetry.RRtempCM;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.Telemetry.RRtempCR;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // Cold pressure is multiplied by 0.000145038 and then by 1000, so 200 gives about
            // 29.01; the three other wheels use the same factor.
            return NewData.Raw.Telemetry.LFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.Telemetry.RFcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.Telemetry.LRcoldPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.Telemetry.RRcoldPressure * 0.000145038 * 1000;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Middle wear fraction scaled to percent, 0.93 giving 93.
            return NewData.Raw.Telemetry.LFwearM*100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.Telemetry.RFwearM * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.Telemetry.LRwearM * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.Telemetry.RRwearM * 100;
        }

        /// <summary>
        /// Builds the current sample from lastData, so lastData must be set when this is called.
        /// The session dictionary is flattened again only when a new dictionary object arrives;
        /// otherwise the cached oldVars is reused.
        /// </summary>
        protected override DataSampleEx GetNewRawData()
        {
            Dictionary<object, object> vars = lastData.SessionData.Dictionnary;
            if (vars != oldSessionDataDict)
            {
                oldVars = ExtractVars(lastData.SessionData.Dictionnary, new string[0], null);
                oldSessionDataDict = vars;
            }
            return new DataSampleEx() { SessionData = lastData.SessionData, Telemetry = lastData.Telemetry, SessionDataDict = oldVars };
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return Splits[0];
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return Splits[1];
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            // Alive only when a sample exists and arrived less than two seconds ago. Once stale,
            // the sample is dropped, map points are cleared and the sample check time is reset, so
            // a restarted feed begins cleanly.
            bool isRunning = lastData != null && lastDataDate.AddSeconds(2) > DateTime.Now;
            if (isRunning == false)
            {
                lastData = null;
                cc.Clear();
                lastSampleIntegrityCheck = DateTime.MinValue;
            }
            return isRunning;
        }

        protected override void PreParseData()
        {
            // When telemetry lacks the switch key, it is derived from the setup dial text: exactly
            // "ON" gives 1, and any other text or missing setup gives 0. Writing it into the live
            // telemetry lets GD_ methods and sample recording see it.
            if (NewData.Raw.Telemetry.ContainsKey("TractionControlSwitch") == false)
            {
                NewData.Raw.Telemetry["TractionControlSwitch"] = NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSwitch == "ON" ? 1 : 0;
            }
            if (NewData.Raw.Telemetry.ContainsKey("TractionControlSetting") == false)
            {
                // The setting is taken as the leading number of the dial text via extractValue, 0
                // when absent or unparsable.
                NewData.Raw.Telemetry["TractionControlSetting"] = extractValue(NewData.Raw.SessionData?.CarSetup?.Chassis?.InCarDials?.TractionControlSetting);
            }
            // Sample recording runs after the derived keys are added so they are recorded too;
            // then the lap fraction, heading, lap distance, sector, completed laps and pit state
            // go to the map builder.
            UpdateSampleData();
            cc.AddPoint(GD_TrackName(), GD_TrackConfig(), Convert.ToDouble(NewData.Raw.Telemetry["LapDistPct"]), NewData.Raw.Telemetry.YawNorth, NewData.Raw.Telemetry.LapDist, NewData.Raw.Telemetry.RaceLapSector.Sector, NewData.Raw.Telemetry.LapCompleted, NewData.Raw.Telemetry.OnPitRoad);
        }


        protected override DataSampleStorage Serialize(ref DataSampleEx value)
        {
            // Telemetry is copied into a plain dictionary and written with full type names so
            // arrays keep $type and $values for ReadStoredValue; nulls are omitted. Session data
            // is kept as raw text plus InfoUpdate and parsed again in DeSerialize.
            string telemetryJson = JsonConvert.SerializeObject(new Dictionary<string, object>(value.Telemetry), Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, NullValueHandling = NullValueHandling.Ignore });
            DataSampleStorage storage = new DataSampleStorage() { SessionDataRaw = value.SessionData.Raw, SessionDataInfoUpdate = value.SessionData.InfoUpdate, Telemetry = telemetryJson };
            return storage;
        }



        private void IRacing_NewData(DataSample sample)
        {
            // Samples with both SessionTime and SessionUniqueID at zero are ignored and do not
            // refresh lastDataDate, so a feed sending only these reads as stopped after two
            // seconds.
            if (sample.Telemetry.SessionTime == 0 && sample.Telemetry.SessionUniqueID == 0)
                return;

            lastData = sample;

            lastDataDate = DateTime.Now;
        }

        private void UpdateSampleData()
        {
            // Throttled to one pass per five seconds.
            if (DateTime.Now > lastSampleIntegrityCheck.AddMilliseconds(5000))
            {
                bool changed = false;
                bool changedsd = false;
                lastSampleIntegrityCheck = DateTime.Now;
                Telemetry t = NewData.Raw.Telemetry;
                lock (sampletelemetry)
                {
                    bool ch = false;
                    // Only keys not yet recorded are added; existing example values are never
                    // overwritten, and the file is written only when something was added.
                    foreach (string kt in t.Keys)
                    {
                        if (sampletelemetry.ContainsKey(kt) == false)
                        {
                            sampletelemetry.Add(kt, t[kt]);
                            ch = true;
                        }
                    }
                    if (ch == true)
                    {
                        changed = true;
                        JsonExtensions.ToSecureJsonFile(sampletelemetry, "PluginsData\\IRacing\\SampleTelemetry.json", false);
                    }

                }
                // SessionDataDict holds the dotted keys produced by ExtractVars in GetNewRawData.
                Dictionary<string, object> sd = NewData.Raw.SessionDataDict;
                lock (samplesessiondata)
                {
                    bool ch = false;
                    foreach (string kt in sd.Keys)
                    {
                        if (samplesessiondata.ContainsKey(kt) == false)
                        {
                            samplesessiondata.Add(kt, sd[kt]);
                            ch = true;
                        }
                    }
                    if (ch == true)
                    {
                        changedsd = true;
                        JsonExtensions.ToSecureJsonFile(samplesessiondata, "PluginsData\\IRacing\\SampleSessionData.json", false);
                    }
                }
                if (changedsd || changed)
                {

                    if (changedsd)
                        Logging.Current.Info("New Iracing session data discovered, refreshing list.");

                    if (changed)
                        Logging.Current.Info("New Iracing telemetry data discovered, refreshing list.");

                    // Listeners are notified once per pass when either sample set grew, after the
                    // log lines.
                    RaiseDataSampleChanged(NewData.Raw);
                }
                checkingSample = false;
            }
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Slip, wheel RPS and wheel speed are declared unavailable, and GD_FeedbackData does
            // not fill them.
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = true,
                RPM = true,
                WheelsRumble = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                YawPitchRoll = true,
                Velocity = true
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Motion values are filled only while the game runs, speed is above 1 km/h and
            // previous data exists; otherwise only DefaultMaxSpeed of 150 is set.
            bool hasMotion = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;

            var feedbackData = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };

            if (hasMotion)
            {
                var r = NewData.Raw.Telemetry;
                // Each corner tries the shockVel name first and the SHshockVel name second.
                float susAngLF = GetTValue(r, "LFshockVel", "LFSHshockVel");
                float susAngRF = GetTValue(r, "RFshockVel", "RFSHshockVel");
                float susAngLR = GetTValue(r, "LRshockVel", "LRSHshockVel");
                float susAngRR = GetTValue(r, "RRshockVel", "RRSHshockVel");

                float susAngCF = GetTValue(r, "CFshockVel", "CFSHshockVel");

                // take center velocity if nothing more better
                if (susAngCF > 0)
                {
                    // Only front corners that read exactly 0 take the centre value, and only when
                    // it is positive; for example LF 0 with CF 0.3 gives LF 0.3, while the rears
                    // are never filled from it.
                    if (susAngLF == 0)
                        susAngLF += susAngCF;

                    if (susAngRF == 0)
                        susAngRF += susAngCF;
                }
                float rumbleLF = GetTValue(r, "TireLF_RumblePitch");
                float rumbleRF = GetTValue(r, "TireRF_RumblePitch");
                float rumbleLR = GetTValue(r, "TireLR_RumblePitch");
                float rumbleRR = GetTValue(r, "TireRR_RumblePitch");


                // suspension velocity order is left front, right front, left rear, right rear
                double[] susAng = new double[]
                {
                    susAngLF, susAngRF, susAngLR, susAngRR
                };
                for (int i = 0; i < 4; i++)
                    feedbackData.SuspensionVelocity[i] = susAng[i];

                // wheel rumble order is left front, right front, left rear, right rear
                double[] rumble = new double[] { rumbleLF, rumbleRF, rumbleLR, rumbleRR };
                for (int i = 0; i < 4; i++)
                {
                    // Rumble pitch is reduced to on or off: any positive value gives 1.
                    feedbackData.WheelRumble[i] = rumble[i] > 0 ? 1 : 0;
                }

                // The grind RPM is passed through unchanged as the grinding value.
                feedbackData.GearGrinding = GetTValue(r, "ShiftGrindRPM");

                feedbackData.VelocityX = GetTValue(r, "VelocityX");
                feedbackData.VelocityY = GetTValue(r, "VelocityY");
                feedbackData.VelocityZ = GetTValue(r, "VelocityZ");

                feedbackData.VerticalAcceleration = GetTValue(r, "VertAccel");
                feedbackData.LongitudinalAcceleration = GetTValue(r, "LongAccel");
                feedbackData.LateralAcceleration = GetTValue(r, "LatAccel");
            }

            return feedbackData;
        }

        /// <summary>
        /// Names are tried in order; the first key whose value is a float, a double or a non-empty
        /// array of either wins. A key holding any other type moves on to the next name, and int or
        /// long values are not accepted here. A call with a single name binds to the overload below
        /// instead.
        /// </summary>
        private static float GetTValue(Telemetry t, params string[] tnames)
        {
            foreach (string name in tnames)
            {
                object value;
                if (t.TryGetValue(name, out value) == true)
                {
                    if (value is float)
                        return (float)value;
                    if (value is double)
                        return (float)(double)value;
                    double[] doubles = value as double[];
                    if (doubles != null && doubles.Length > 0)
                        return (float)doubles[0];
                    float[] floats = value as float[];
                    if (floats != null && floats.Length > 0)
                        return floats[0];

                }
            }
            return 0;
        }
        /// <summary>
        /// Accepts float, double, the first element of a non-empty double or float array, long and
        /// int, so an int CarLeftRight of 2 gives 2f; a missing key, an empty array or any other
        /// type gives 0.
        /// </summary>
        private static float GetTValue(Telemetry t, string tname)
        {
            object value;
            if (t.TryGetValue(tname, out value) == true)
            {
                if (value is float)
                    return (float)value;
                if (value is double)
                    return (float)(double)value;
                double[] doubles = value as double[];
                if (doubles != null && doubles.Length > 0)
                    return (float)doubles[0];
                float[] floats = value as float[];
                if (floats != null && floats.Length > 0)
                    return floats[0];
                if (value is long)
                    return (long)value;
                if (value is int)
                    return (int)value;
            }
            return 0f;
        }
    }
}
