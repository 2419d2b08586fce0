// Stand-in for the game's RaceRoom shared memory layout (R3E.Data, not served): the block the game
// writes to its "$R3E" map, with only the fields the RaceRoom reader reads.
using System.Runtime.InteropServices;

namespace R3E.Data
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public double X, Y, Z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Orientation
    {
        public float Pitch, Yaw, Roll;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Sectors
    {
        public float Sector1, Sector2, Sector3;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TireData
    {
        public float FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TireTemperature
    {
        public float Left, Center, Right;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TireTempInformation
    {
        public TireTemperature CurrentTemp;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TireTemp
    {
        public TireTempInformation FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BrakeTempInformation
    {
        public float CurrentTemp;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BrakeTemp
    {
        public BrakeTempInformation FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Flags
    {
        public int Yellow, Blue, Black, Green, Checkered, White;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Drs
    {
        public int Available, Engaged;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CarDamage
    {
        public float Engine, Transmission, Aerodynamics;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PlayerData
    {
        public Vector3 Position;
        public Vector3 LocalAngularVelocity;
        public TireData SuspensionVelocity;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DriverInfo
    {
        /// <summary>
        /// The real DriverInfo holds more fields after Name, such as CarNumber and TeamId, so
        /// SlotId here does not sit where the game writes it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        public int SlotId, ClassId, ModelId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DriverData
    {
        public DriverInfo DriverInfo;
        public int Place, CompletedLaps, InPitlane;
        public float LapDistance, CarSpeed, TimeDeltaFront;
        public Vector3 Position;
        public Sectors SectorTimePreviousSelf, SectorTimeBestSelf;
    }

    /// <summary>
    /// Times are in seconds, speeds in m/s, engine speeds in rad/s, pressures in kPa; int flags
    /// are 1 when set, 0 when not and -1 when unknown.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Shared
    {
        /// <summary>
        /// GamePaused sits at offset 0 here, whereas the game's $R3E block opens with VersionMajor,
        /// VersionMinor, AllDriversOffset and DriverDataSize. Because this struct lists only some
        /// fields, in sequential order, its offsets do not match the game's map.
        /// </summary>
        public int GamePaused, GameInMenus, SessionType, NumberOfLaps, NumCars, Position, CompletedLaps, TrackSector;
        public int StartLights, CurrentLapValid, InPitlane, PitLimiter, Gear, NumGears;
        public float SessionTimeRemaining, LayoutLength, CarSpeed, EngineRps, MaxEngineRps, UpshiftRps;
        public float Throttle, Brake, Clutch, BrakeBias, FuelLeft, FuelCapacity, TurboPressure;
        public float EngineWaterTemp, EngineOilTemp, EngineOilPressure;
        public float LapTimeBestSelf, LapTimePreviousSelf, LapTimeCurrentSelf, TimeDeltaBestSelf;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TrackName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LayoutName;
        public DriverInfo VehicleInfo;
        public Sectors SectorTimesCurrentSelf;
        public Flags Flags;
        public Drs Drs;
        public CarDamage CarDamage;
        public Orientation CarOrientation;
        public PlayerData Player;
        public TireData TireGrip, TireWear, TireDirt, TirePressure, TireRps;
        public TireTemp TireTemp;
        public BrakeTemp BrakeTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public DriverData[] DriverData;
    }
}
