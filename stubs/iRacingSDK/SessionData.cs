// Stands in for the iRacingSDK library's SessionData: the game's session YAML as text, as nested
// dictionaries (Dictionnary) and as the typed sections the reader uses.
using System.Collections.Generic;

namespace iRacingSDK
{
    /// <summary>
    /// Only the YAML keys named in these classes are filled, and any other key reaches callers only
    /// through Raw and Dictionnary, whereas the iRacingSDK classes map many more keys of the
    /// session YAML.
    /// </summary>
    public class SessionData
    {
        public string Raw { get; set; }
        public int InfoUpdate { get; set; }
        public Dictionary<object, object> Dictionnary { get; set; }
        public _WeekendInfo WeekendInfo { get; set; }
        public _SessionInfo SessionInfo { get; set; }
        public _SplitTimeInfo SplitTimeInfo { get; set; }
        public _DriverInfo DriverInfo { get; set; }
        public _CarSetup CarSetup { get; set; }
    }

    public class _WeekendInfo
    {
        public string TrackName { get; set; }
        public string TrackConfigName { get; set; }
        public string TrackLength { get; set; }
        public string EventType { get; set; }
    }

    public class _SessionInfo
    {
        public _Sessions[] Sessions { get; set; }
    }

    public class _Sessions
    {
        public long SessionNum { get; set; }
        public string SessionLaps { get; set; }
        public string SessionType { get; set; }
        public _ResultsPositions[] ResultsPositions { get; set; }
    }

    public class _ResultsPositions
    {
        public long Position { get; set; }
        public long CarIdx { get; set; }
        public double FastestTime { get; set; }
        public double LastTime { get; set; }
    }

    public class _SplitTimeInfo
    {
        public _Sectors[] Sectors { get; set; }
    }

    public class _Sectors
    {
        public long SectorNum { get; set; }
        public double SectorStartPct { get; set; }
    }

    public class _DriverInfo
    {
        public double DriverCarRedLine { get; set; }
        public _Drivers[] Drivers { get; set; }
    }

    public class _Drivers
    {
        public long CarIdx { get; set; }
        public string UserName { get; set; }
        public string CarNumber { get; set; }
        public string CarScreenName { get; set; }
        public string CarClassShortName { get; set; }
        public long IRating { get; set; }
        public long IsSpectator { get; set; }
        public long CarIsPaceCar { get; set; }
    }

    public class _CarSetup
    {
        public _Chassis Chassis { get; set; }
    }

    public class _Chassis
    {
        public _InCarDials InCarDials { get; set; }
    }

    public class _InCarDials
    {
        public string TractionControlSwitch { get; set; }
        public string TractionControlSetting { get; set; }
    }
}
