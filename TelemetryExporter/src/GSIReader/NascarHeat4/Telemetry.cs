/*
 * Defines the plain data shapes that the exporter fills from the game's own structures and
 * serializes to JSON, one Telemetry object per send. Telemetry is the root object. It holds
 * session and lap values, the input axes, a CarComponentStatus (fuel, temperatures, damage and
 * four TireStatus entries) and a TelemetryCarPacket (four Wheel objects, a velocity vector and
 * engine values). Newtonsoft writes public fields and properties under their own names, so these
 * member names, odd casing included, are the keys a reader sees. Renaming one changes the output.
 * The two enums receive the game's raw integers by a direct cast.
 */
using System;
using System.Runtime.CompilerServices;

namespace GSIReader.NascarHeat4
{
    /// <summary>
    /// Filled by TelemetryExporter.Convert. Its fuel fields are already converted to liters there.
    /// </summary>
    public class CarComponentStatus
    {
        public float OilTemp;
        public float water_temp;
        public float FuelLiters;
        public float EstimatedFuelPerLapLiters;
        /// <summary>
        /// Three entries, taken from the x, y and z of the game's damage vector in that order.
        /// </summary>
        public float[] DamageAmount;
        /// <summary>
        /// Four entries, copied in the order the game stores its tires.
        /// </summary>
        public TireStatus[] TireStatus;
    }

    /// <summary>
    /// CopyStruct copies the game's tire struct into this one by memory position. Field count,
    /// order and types must therefore match it exactly, or values land in the wrong fields.
    /// </summary>
    public struct TireStatus
    {
        public float Wear;
        public float InnerTemp;
        public float MiddleTemp;
        public float OuterTemp;
    }

    public class Telemetry
    {
        public CarComponentStatus CarComponentStatus;
        public TelemetryCarPacket LCarPacket;
        public string TrackFullName;
        public float FuelCapacity { get; internal set; }
        public float FuelCapacityLiters { get; internal set; }
        public float TrackLength;
        public string TrackName;
        public string TrackLocation;
        public string DriverName;
        public float ElapsedLapTime;
        public int CurrentLap;
        public int Place;
        public float FastestLap;
        public float LastLapTime;
        public float TimeFromLeader;
        public bool IsPitOpen;
        /// <summary>
        /// Cast straight from the game's integer, so several flags can be set at once.
        /// </summary>
        public TelemetryDriverStatus DriverStatus;
        public bool HasFinishedStage;
        /// <summary>
        /// Brake, Cluth and Throttle come from the controller's analog axes, not from the physics
        /// packet, whose own throttle is separate. Cluth is serialized under exactly that spelling.
        /// </summary>
        public float Brake;
        public float Cluth;
        public float Throttle;
        public bool IsPaused;
    }

    
    public class TelemetryPoint3D
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }
    
    public class Quaternion
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public double w { get; set; }
    }
    
    /// <summary>
    /// ModelF and RigidbodyF have the same shape: a position, an int named pad and an orientation.
    /// </summary>
    public class ModelF
    {
        public TelemetryPoint3D Position { get; set; }
        public int pad { get; set; }
        public Quaternion Orientation { get; set; }
    }
    
    public class RigidbodyF
    {
        public TelemetryPoint3D Position { get; set; }
        public int pad { get; set; }
        public Quaternion Orientation { get; set; }
    }
    
    public class WheelPose
    {
        public TelemetryPoint3D Position { get; set; }
        public int pad { get; set; }

        public Quaternion Orientation { get; set; }
    }
    
    public class Wheel
    {
        public WheelPose Pose { get; set; }
        public double skid_amount { get; set; }
        public double speed { get; set; }
        public int wheel_flags { get; set; }

        /// <summary>
        /// Cast from the game's integer. Without a string enum converter, Newtonsoft writes it as
        /// that number, including values not named in TelemetrySurfaceType.
        /// </summary>
        public TelemetrySurfaceType surface { get; set; }

        public double lat_terrain_speed { get; set; }

        public double lon_terrain_speed { get; set; }

        public double brake_pressure { get; set; }

        public double wheel_speed_diff { get; set; }
        public double wheel_slip { get; set; }
        public double wheel_vert_pressure { get; set; }
    }

    /// <summary>
    /// The numbers must stay as they are, because the game's integer is cast directly. Terrain
    /// codes sit below 100, the ST_ codes from 100, and the pit markers from 1000.
    /// </summary>
    public enum TelemetrySurfaceType
    {
        TERRAIN_ASPHALT = 0,
        TERRAIN_GRAVEL = 1,
        TERRAIN_DIRT = 2,
        TERRAIN_MUD = 3,
        TERRAIN_SNOW = 4,
        TERRAIN_TRACK_ASPHALT = 5,
        TERRAIN_TRACK_DIRT = 6,
        TERRAIN_APRON = 7,
        TERRAIN_PENALTY_GRASS = 10,
        TERRAIN_PENALTY_TALLGRASS = 11,
        TERRAIN_PENALTY_ROCK = 12,
        TERRAIN_PENALTY_SAND = 13,
        TERRAIN_PENALTY_WATER = 14,
        TERRAIN_PENALTY_OFFROADMUD = 15,
        TERRAIN_PENALTY_BERM = 16,
        TERRAIN_GRASS = 20,
        TERRAIN_TALLGRASS = 21,
        TERRAIN_ROCK = 22,
        TERRAIN_SAND = 23,
        TERRAIN_SHALLOW_WATER = 24,
        TERRAIN_OFFROADMUD = 25,

        ST_DEFAULT = 100,
        ST_CONCRETE = 101,
        ST_FLESH = 102,
        ST_FUR = 103,
        ST_GLASS = 104,
        ST_METAL = 105,
        ST_PLASTIC = 106,
        ST_RUBBER = 107,
        ST_WOOD = 108,
        ST_CAR = 109,
        ST_WALL = 110,
        ST_INVALID = 111,

        ST_SPECIAL_PIT_ENTRY = 1000,
        ST_SPECIAL_CHEATER = 1001,
        ST_SPECIAL_PIT_EXIT_INVALID = 1002,
        ST_SPECIAL_PIT_ENTRY_2 = 1003,
        ST_SPECIAL_PIT_ENTRY_WARN = 1004,
        ST_SPECIAL_PIT_ENTRY_WARN_2 = 1005,
        ST_SPECIAL_PIT_EXIT = 1006,
    }
    
    public class TelemetryCarPacket
    {
        public ModelF model_f { get; set; }
        public RigidbodyF rigidbody_f { get; set; }
        public TelemetryPoint3D velocity { get; set; }
        public Wheel wheel_lf { get; set; }
        public Wheel wheel_rf { get; set; }
        public Wheel wheel_lr { get; set; }
        public Wheel wheel_rr { get; set; }

        /// <summary>
        /// Builds a new array on each call in the order left front, right front, left rear, right
        /// rear. Entries are null where a wheel was not set.
        /// </summary>
        public Wheel[] GetWheels()
        {
            return new[] {wheel_lf, wheel_rf, wheel_lr, wheel_rr};
        }

        public double Rpm { get; set; }

        public double ui_damage_redline_adjusted_rpm { get; set; }

        public double speed { get; set; }

        public double throttle { get; set; }

        public double steering { get; set; }

        public double longitude { get; set; }

        public int gear { get; set; }
        public int status_flags { get; set; }
        public int cur_lap { get; set; }
        public int place { get; set; }

        public double alpha { get; set; }

        public double draft_gauge { get; set; }
        public double draft_ahead_pct { get; set; }

        public double engine_load { get; set; }

        public double transwhine_in_RPM { get; set; }
        
        public double transwhine_out_RPM { get; set; }

        public double transwhine_load { get; set; }
        
        public bool IsPaused { get; set; }
    }
    
    /// <summary>
    /// Each member is a single bit. For example, 0x24 reads as DRIVERSTATUS_IS_PLAYER with
    /// DRIVERSTATUS_IN_STALL.
    /// </summary>
    [Flags]
    public enum TelemetryDriverStatus
    {
        DRIVERSTATUS_PIT_SOON = 0x00000001,
        DRIVERSTATUS_PIT_DESIRE = 0x00000002,
        DRIVERSTATUS_IN_STALL = 0x00000004,
        DRIVERSTATUS_IN_LANE = 0x00000008,
        DRIVERSTATUS_WARN_NOCONTROLS = 0x00000010,
        DRIVERSTATUS_IS_PLAYER = 0x00000020,
        DRIVERSTATUS_NETCAR_ABANDONED = 0x00000040,
        DRIVERSTATUS_PITARM_WAVING = 0x000000080,
        DRIVERSTATUS_PLAYER_STRANDED = 0x00000100,

    };
    
}
