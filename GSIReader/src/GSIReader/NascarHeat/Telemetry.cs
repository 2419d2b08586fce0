/*
 * Holds one telemetry sample as plain public fields with no logic of their own: Telemetry carries
 * track, lap, timing, pedal and driver values and nests a CarComponentStatus for oil, water, fuel,
 * damage and tyre status.
 */
using GSIReader.NascarHeat;
using System;

namespace GSIReader.NascarHeat
{
    /// <summary>
    /// Temperatures are in Fahrenheit; the manager converts them.
    /// </summary>
    public class CarComponentStatus
    {
        public float OilTemp;
        public float water_temp;
        public float FuelLiters;
        public float EstimatedFuelPerLapLiters;


        /// <summary>
        /// Nothing here allocates these arrays, so they stay null until something assigns them.
        /// </summary>
        public float[] DamageAmount;
        public TireStatus[] TireStatus;
    }

    public class Telemetry
    {
        public CarComponentStatus CarComponentStatus;
        public TelemetryCarPacket LCarPacket;
        public String TrackFullName;
        public float TrackLength;
        public String TrackName;
        public String TrackLocation;
        public String DriverName;
        /// <summary>
        /// Lap times are in seconds and converted through TimeSpanFromSeconds.
        /// </summary>
        public float ElapsedLapTime;
        public Int32 CurrentLap;
        public Int32 Place;
        public float FastestLap;
        public float LastLapTime;
        public float TimeFromLeader;
        public Boolean IsPitOpen;
        public TelemetryDriverStatus DriverStatus;
        public Boolean HasFinishedStage;
        public float Brake;
        public float Cluth;
        public float Throttle;
        public bool IsPaused;
        /// <summary>
        /// Only code in the same assembly can set FuelCapacity, while FuelCapacityLiters can be set
        /// from anywhere.
        /// </summary>
        public float FuelCapacity { get; internal set; }
        public float FuelCapacityLiters { get; set; }
    }
}
