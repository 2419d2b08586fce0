/*
 * Model classes that Newtonsoft fills from the JSON bodies returned by FernbusHelper, one property
 * per JSON field. Vehicle is what FernbusManager mostly reads. It nests Gearbox, Wheel and Button
 * entries, plus Location and Rotation, which Wheel and the player model reuse. World carries time
 * and weather values. Properties absent from a response keep their defaults, so nested objects
 * such as Gearbox or Rotation can be null.
 */
using System;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    /// <summary>
    /// URL Path:     /Vehicles/Current
    ///             Gets the runtime data of the currently used vehicle.The vehicle must be instantiated in the world.
    ///             Variables are different on all vehicles.
    ///
    ///Checked Variables:
    ///  - property and function existence, availability
    ///  - variable categories, and types
    ///  - missing configured variables
    ///  - extra implement variables which are not configured yet
    ///
    /// </summary>
    public class Vehicle
    {
        public string ActorName { get; set; }
        public string InputIdentifier { get; set; }
        public bool IsPlayerControlled { get; set; }
        /// <summary>
        /// Read by FernbusManager as km/h; feedback is produced only when this is above 1.
        /// </summary>
        public double Speed { get; set; }
        public double Rpm { get; set; }
        public long IdleRpm { get; set; }
        public long MaxRpm { get; set; }
        public long Mass { get; set; }
        public long Steering { get; set; }
        /// <summary>
        /// A 0..1 fraction, like Brake and Gearbox.Clutch.
        /// </summary>
        public double Throttle { get; set; }
        public double Brake { get; set; }
        /// <summary>
        /// Reported as a full handbrake (100) when true and as 0 otherwise.
        /// </summary>
        public bool FixingBrake { get; set; }
        public double Load { get; set; }
        public bool EngineStarted { get; set; }
        public string GearboxType { get; set; }
        public bool LowFuelWarning { get; set; }
        public Location Location { get; set; }
        /// <summary>
        /// FernbusManager negates roll and yaw and passes pitch through.
        /// </summary>
        public Rotation Rotation { get; set; }
        /// <summary>
        /// FernbusManager treats a positive state as not left and a negative state as not right,
        /// and needs IndicatorValue above 0 for either side.
        /// </summary>
        public long IndicatorState { get; set; }
        public long IndicatorValue { get; set; }
        public bool WarningLights { get; set; }
        public bool IsOffroad { get; set; }
        public bool DaytimeLight { get; set; }
        public bool ParkingLight { get; set; }
        public bool Headlight { get; set; }
        public bool TravellerLight { get; set; }
        public bool FogLight { get; set; }
        public bool RearFogLight { get; set; }
        public bool MainLight { get; set; }
        public bool DashboardLight { get; set; }
        public bool IsRadioPlaying { get; set; }
        public string ActiveRadioChannel { get; set; }
        public long RadioVolume { get; set; }
        public bool PassengerDoorsOpen { get; set; }
        public bool LuggageDoorsOpen { get; set; }
        public long NumSeats { get; set; }
        public long NumOccupiedSeats { get; set; }
        public bool IgnitionEnabled { get; set; }
        /// <summary>
        /// Reported as the water temperature.
        /// </summary>
        public double EngineTemperature { get; set; }
        public long WiperLevel { get; set; }
        public bool DestinationDisplayActive { get; set; }
        public bool CruiseControlActive { get; set; }
        public long AllowedSpeed { get; set; }
        public bool IsAtStop { get; set; }
        public long DirtIntensity { get; set; }
        /// <summary>
        /// CurrentFuel and MaxFuel feed the fuel level and capacity getters; DisplayFuel is not
        /// used there.
        /// </summary>
        public double CurrentFuel { get; set; }
        public long MaxFuel { get; set; }
        public double DisplayFuel { get; set; }
        public Button[] Buttons { get; set; }
        /// <summary>
        /// Suspension velocity is computed only when this array holds exactly four wheels.
        /// </summary>
        public Wheel[] Wheels { get; set; }
        public Gearbox Gearbox { get; set; }
    }

    public class Button
    {
        public string BoneName { get; set; }
        public string BoneName2 { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Type { get; set; }
        public string ClickAction { get; set; }
        public double ValueX { get; set; }
        public double ValueY { get; set; }
    }

    public class Wheel
    {
        /// <summary>
        /// The per-tick suspension velocity is this value minus PreviousSuspension.
        /// </summary>
        public double CurrentSuspension { get; set; }
        public double PreviousSuspension { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        public double SuspensionForce { get; set; }
        public bool OnGround { get; set; }
        public bool HasContraction { get; set; }
    }

    public class Gearbox
    {
        /// <summary>
        /// For the gear display, -1 means reverse and 0 means neutral.
        /// </summary>
        public long CurrentGear { get; set; }
        public long TargetGear { get; set; }
        /// <summary>
        /// Cast to int for the maximum gear count.
        /// </summary>
        public long GearCount { get; set; }
        public double Clutch { get; set; }
        public string AutomaticMode { get; set; }
    }

    /// <summary>
    /// URL Path:     /World
    ///             Gets the runtime data of the world.
    ///             
    ///Checked Variables:
    ///  - general runtime data of game world
    ///
    /// </summary>
    public class World
    {
        public string LevelName { get; set; }
        public bool IsInMainMenu { get; set; }
        public DateTimeOffset DateTime { get; set; }
        public bool NightLightEnabled { get; set; }
        public long TimeFactor { get; set; }
        public double BaseLatitude { get; set; }
        public double BaseLongitude { get; set; }
        public double Temperature { get; set; }
        public long Wetness { get; set; }
        public long RainIntensity { get; set; }
        public long SnowIntensity { get; set; }
        public long SnowPack { get; set; }
        public long CloudIntensity { get; set; }
        public double NebularIntensity { get; set; }
        public long WindIntensity { get; set; }
    }

    /// <summary>
    /// URL Path:     /Map
    ///             Gets the runtime data of the active map.
    ///Checked Variables:
    ///  - general runtime data of used game map or level
    ///
    /// </summary>
    public class Map
    {
        public string MapName { get; set; }
        public string MapDisplayName { get; set; }
        public Size WorldSize { get; set; }
        public double WorldScale { get; set; }
        public double TimeLapse { get; set; }
    }

    /// <summary>
    /// FernbusReader.Distance uses this as a point in three dimensions.
    /// </summary>
    public class Location
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class Rotation
    {
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
    }

    public class Size
    {
        public long X { get; set; }
        public long Y { get; set; }
    }
}
