/*
 * Gives every GD_ override in this class a fixed result, so a subclass overrides only the values
 * its data source reports and inherits the rest. Each override except GD_MaxGears carries
 * [NotAvailable]. Most return 0, TimeSpan.Zero or null. The exceptions are a gear of "N", a
 * maximum rpm and turbo of 100, MapAllowed false and an empty session type name. The rawDataType
 * and readerType constraints are passed on to GameManagerBase unchanged.
 */
using System;

namespace GameReaderCommon
{
    /// <summary>
    /// A game reader that doesn't offer much info for the games. Intended for managers that use external app (via UDP etc) for communication.
    /// </summary>
    public abstract class SimpleGameManagerBase<rawDataType, readerType> : GameManagerBase<rawDataType, readerType>
        where rawDataType : new()
        where readerType : IDisposable
    {
        /// <summary>
        /// Unlike the rest, this override carries no [NotAvailable] tag; it still reports 0 gears.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return 0;
        }

        /// <summary>
        /// Handbrake reads 0, like the other pedal inputs further down.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Flag getters return int, and every flag colour in this class returns 0, orange and green
        /// included.
        /// </summary>
        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        /// <summary>
        /// Engine map is nullable and returns null, not 0, so no map value is reported.
        /// </summary>
        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// The two turn-indicator overrides are public rather than protected because an override
        /// keeps the accessibility of the member it overrides.
        /// </summary>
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

        /// <summary>
        /// MapAllowed returns false; it is the only boolean override here.
        /// </summary>
        [NotAvailable]
        protected override bool GD_MapAllowed()
        {
            return false;
        }

        /// <summary>
        /// Track length is 0 and the car coordinates further down are null, so no position or
        /// distance data comes from this class.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        /// <summary>
        /// ABS and TC each have an active flag and a level, and all four read 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }

        /// <summary>
        /// Lap-time getters use TimeSpan.Zero rather than null because their return type is not
        /// nullable. The same holds for current lap, last lap and session time left.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override double GD_Brake()
        {
            return 0;
        }

        /// <summary>
        /// Declared nullable, but returns 0 rather than null.
        /// </summary>
        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return 0;
        }

        /// <summary>
        /// The four brake temperatures, the four tyre pressures and the per-wheel tyre temperature,
        /// dirt and wear getters each follow front-left, front-right, rear-left, rear-right order,
        /// and each returns 0.
        /// </summary>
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

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Returns a null coordinate array, not an empty one, so indexing the result without a null
        /// check throws.
        /// </summary>
        [NotAvailable]
        protected override double[] GD_CarCoordinates()
        {
            return null;
        }

        /// <summary>
        /// Five damage values, numbered 1 to 5, all read 0.
        /// </summary>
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

        /// <summary>
        /// Car model, track name and track config are strings that return null.
        /// </summary>
        [NotAvailable]
        protected override string GD_CarModel()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            return 0;
        }

        /// <summary>
        /// The lap counters, completed and total, and the race position all read 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// The sector index is 0, and both sector times further down are null.
        /// </summary>
        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

        /// <summary>
        /// Both deltas are nullable and return null, so no delta is reported against the session
        /// best or the all-time best.
        /// </summary>
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        /// <summary>
        /// DRS available and DRS enabled both read 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        /// <summary>
        /// Tyre temperatures come at two levels: inner, middle and outer per wheel here, and one
        /// value per wheel further down. All of them read 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return 0;
        }

        /// <summary>
        /// Oil pressure, oil temperature and water temperature read 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0;
        }

        /// <summary>
        /// The black, blue, checkered, white and yellow flags also return 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        /// <summary>
        /// Fuel level and fuel capacity (GD_MaxFuel) both read 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Fuel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Throttle()
        {
            return 0;
        }

        /// <summary>
        /// The gear is the string "N" rather than null or empty, so gear text is never blank.
        /// </summary>
        [NotAvailable]
        protected override string GD_Gear()
        {
            return "N";
        }

        /// <summary>
        /// The pit flag, the pit-lane flag and the pit limiter all read 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0;
        }

        /// <summary>
        /// Maximum rpm is 100 rather than 0, so dividing GD_Rpms' fixed 0 by it gives 0, whereas 0
        /// / 0 would give NaN.
        /// </summary>
        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 100;
        }

        /// <summary>
        /// Maximum turbo is also 100, with GD_Turbo fixed at 0, giving the same 0 / 100 = 0 ratio.
        /// </summary>
        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 100;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        /// <summary>
        /// Road and air temperature both read 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Rpms()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// The session type name is an empty string, not null.
        /// </summary>
        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        /// <summary>
        /// Speed, throttle, brake, clutch, rpm and engine torque all read 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_SpeedKmh()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        [NotAvailable]
        protected override string GD_TrackName()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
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

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Sector times are nullable and return null.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }
    }
}
