// Stands in for the iRacingSDK library's Telemetry: the variables of one tick by name, with typed
// views of those the reader uses (0, false or null when the game does not publish one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace iRacingSDK
{
    public class Telemetry : Dictionary<string, object>
    {
        internal SessionData Session;

        /// <summary>
        /// A name the game does not publish gives the type's default here, and a boxed value of
        /// another numeric type is converted, whereas iRacingSDK's properties cast the stored value
        /// directly.
        /// </summary>
        T Get<T>(string name) => TryGetValue(name, out var value) && value != null ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T);

        T[] GetArray<T>(string name) => TryGetValue(name, out var value) ? value as T[] : null;

        /// <summary>
        /// A car has data while its lap position is known (the game gives -1 for cars not in the
        /// world).
        /// </summary>
        public bool HasData(int carIdx) => CarIdxLapDistPct is float[] pct && carIdx >= 0 && carIdx < pct.Length && pct[carIdx] >= 0;

        /// <summary>
        /// The sector (from 0) of the lap position, from the sector starts of the session data.
        /// </summary>
        public LapSector RaceLapSector
        {
            get
            {
                var pct = Get<float>("LapDistPct");
                var sectors = Session?.SplitTimeInfo?.Sectors;
                return new LapSector { Sector = sectors == null ? 0 : Math.Max(0, sectors.Count(i => i.SectorStartPct <= pct) - 1) };
            }
        }

        public float Pitch => Get<float>("Pitch");
        public float Roll => Get<float>("Roll");
        public float Yaw => Get<float>("Yaw");
        public float YawNorth => Get<float>("YawNorth");
        public bool IsReplayPlaying => Get<bool>("IsReplayPlaying");
        public float dcABS => Get<float>("dcABS");
        public float dcTractionControl => Get<float>("dcTractionControl");
        public float LapBestLapTime => Get<float>("LapBestLapTime");
        public float LapCurrentLapTime => Get<float>("LapCurrentLapTime");
        public float LapLastLapTime => Get<float>("LapLastLapTime");
        public int LapCompleted => Get<int>("LapCompleted");
        public float LapDist => Get<float>("LapDist");
        public float LapDeltaToSessionBestLap => Get<float>("LapDeltaToSessionBestLap");
        public bool LapDeltaToSessionBestLap_OK => Get<bool>("LapDeltaToSessionBestLap_OK");
        public float LapDeltaToOptimalLap => Get<float>("LapDeltaToOptimalLap");
        public float Brake => Get<float>("Brake");
        public float Clutch => Get<float>("Clutch");
        public float Throttle => Get<float>("Throttle");
        public float RPM => Get<float>("RPM");
        public float Speed => Get<float>("Speed");
        public float OilPress => Get<float>("OilPress");
        public float OilTemp => Get<float>("OilTemp");
        public float WaterTemp => Get<float>("WaterTemp");
        public float FuelLevel => Get<float>("FuelLevel");
        public float FuelLevelPct => Get<float>("FuelLevelPct");
        public bool OnPitRoad => Get<bool>("OnPitRoad");
        public SessionFlags SessionFlags => (SessionFlags)Get<int>("SessionFlags");
        public EngineWarnings EngineWarnings => (EngineWarnings)Get<int>("EngineWarnings");
        public int SessionNum => Get<int>("SessionNum");
        public double SessionTime => Get<double>("SessionTime");
        public int SessionUniqueID => Get<int>("SessionUniqueID");
        public double SessionTimeRemain => Get<double>("SessionTimeRemain");
        public int RaceLaps => Get<int>("RaceLaps");
        // Typed here so that a replayed sample gives it back as an int, as the reader unboxes it.
        public int PlayerCarPosition => Get<int>("PlayerCarPosition");
        public float[] CarIdxLapDistPct => GetArray<float>("CarIdxLapDistPct");
        public bool[] CarIdxOnPitRoad => GetArray<bool>("CarIdxOnPitRoad");
        public int[] CarIdxLapCompleted => GetArray<int>("CarIdxLapCompleted");
        public float LFtempCL => Get<float>("LFtempCL");
        public float LFtempCM => Get<float>("LFtempCM");
        public float LFtempCR => Get<float>("LFtempCR");
        public float RFtempCL => Get<float>("RFtempCL");
        public float RFtempCM => Get<float>("RFtempCM");
        public float RFtempCR => Get<float>("RFtempCR");
        public float LRtempCL => Get<float>("LRtempCL");
        public float LRtempCM => Get<float>("LRtempCM");
        public float LRtempCR => Get<float>("LRtempCR");
        public float RRtempCL => Get<float>("RRtempCL");
        public float RRtempCM => Get<float>("RRtempCM");
        public float RRtempCR => Get<float>("RRtempCR");
        public float LFcoldPressure => Get<float>("LFcoldPressure");
        public float RFcoldPressure => Get<float>("RFcoldPressure");
        public float LRcoldPressure => Get<float>("LRcoldPressure");
        public float RRcoldPressure => Get<float>("RRcoldPressure");
        public float LFwearM => Get<float>("LFwearM");
        public float RFwearM => Get<float>("RFwearM");
        public float LRwearM => Get<float>("LRwearM");
        public float RRwearM => Get<float>("RRwearM");
    }

    public struct LapSector
    {
        public int Sector;
    }
}
