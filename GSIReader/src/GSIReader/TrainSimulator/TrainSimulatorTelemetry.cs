/*
 * Holds one Train Simulator sample as deserialized by TrainSimulatorReader. Almost every reading
 * is a double with matching _min and _max companions, three strings describe the locomotive, and
 * TelemeryEntries keeps the raw key/value map. Keys absent from a datagram leave a property at 0
 * or null. TrainSimulatorManager relies on this for its speed fallback and its running check.
 */
using System.Collections.Generic;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorTelemetry
    {
        /// <summary>
        /// Newtonsoft's default settings match JSON keys to these names case-insensitively, so a
        /// key "active" or "ACTIVE" still fills Active.
        /// </summary>
        public double Active { get; set; }
        public double Active_min { get; set; }
        /// <summary>
        /// Nothing in this code clamps a value to its _min or _max; the bounds are carried
        /// alongside it unchanged.
        /// </summary>
        public double Active_max { get; set; }
        public double TractiveEffort { get; set; }
        public double TractiveEffort_min { get; set; }
        public double TractiveEffort_max { get; set; }
        /// <summary>
        /// Reported by TrainSimulatorManager as RPM without any scaling.
        /// </summary>
        public double RPM { get; set; }
        public double RPM_min { get; set; }
        /// <summary>
        /// Used directly as the maximum RPM, so a packet without it gives a maximum of 0.
        /// </summary>
        public double RPM_max { get; set; }
        public double RPMDelta { get; set; }
        public double RPMDelta_min { get; set; }
        public double RPMDelta_max { get; set; }
        public double CompressorState { get; set; }
        public double CompressorState_min { get; set; }
        public double CompressorState_max { get; set; }
        /// <summary>
        /// Not mapped to feedback; TrainSimulatorManager leaves the wheel-slip capability unset.
        /// </summary>
        public double Wheelslip { get; set; }
        public double Wheelslip_min { get; set; }
        public double Wheelslip_max { get; set; }
        public double Headlights { get; set; }
        public double Headlights_min { get; set; }
        public double Headlights_max { get; set; }
        /// <summary>
        /// The pressure readings in this group are stored exactly as sent; no unit conversion is
        /// applied anywhere in this code.
        /// </summary>
        public double AuxReservoirPressure { get; set; }
        public double AuxReservoirPressure_min { get; set; }
        public double AuxReservoirPressure_max { get; set; }
        public double MainReservoirPressurePSIDisplayed { get; set; }
        public double MainReservoirPressurePSIDisplayed_min { get; set; }
        public double MainReservoirPressurePSIDisplayed_max { get; set; }
        public double EqReservoirPressurePSIAdvanced { get; set; }
        public double EqReservoirPressurePSIAdvanced_min { get; set; }
        public double EqReservoirPressurePSIAdvanced_max { get; set; }
        public double BrakePipePressureTailEnd { get; set; }
        public double BrakePipePressureTailEnd_min { get; set; }
        public double BrakePipePressureTailEnd_max { get; set; }
        public double AirBrakePipePressurePSIDisplayed { get; set; }
        public double AirBrakePipePressurePSIDisplayed_min { get; set; }
        public double AirBrakePipePressurePSIDisplayed_max { get; set; }
        /// <summary>
        /// Train and locomotive brake-cylinder values are kept as separate members, and none of
        /// them feed GD_Brake.
        /// </summary>
        public double TrainBrakeCylinderPressurePSI { get; set; }
        public double TrainBrakeCylinderPressurePSI_min { get; set; }
        public double TrainBrakeCylinderPressurePSI_max { get; set; }
        public double DisableBrakeNotches { get; set; }
        public double DisableBrakeNotches_min { get; set; }
        public double DisableBrakeNotches_max { get; set; }
        public double Ammeter { get; set; }
        public double Ammeter_min { get; set; }
        public double Ammeter_max { get; set; }
        public double EngineStop { get; set; }
        public double EngineStop_min { get; set; }
        public double EngineStop_max { get; set; }
        public double EngineStart { get; set; }
        public double EngineStart_min { get; set; }
        public double EngineStart_max { get; set; }
        public double AirBrakePipePressurePSI { get; set; }
        public double AirBrakePipePressurePSI_min { get; set; }
        public double AirBrakePipePressurePSI_max { get; set; }
        public double LocoBrakeCylinderPressurePSI { get; set; }
        public double LocoBrakeCylinderPressurePSI_min { get; set; }
        public double LocoBrakeCylinderPressurePSI_max { get; set; }
        public double LocoBrakeCylinderPressurePSIDisplayed { get; set; }
        public double LocoBrakeCylinderPressurePSIDisplayed_min { get; set; }
        public double LocoBrakeCylinderPressurePSIDisplayed_max { get; set; }
        public double LocoBrakeCylinderPressurePSIAdvanced { get; set; }
        public double LocoBrakeCylinderPressurePSIAdvanced_min { get; set; }
        public double LocoBrakeCylinderPressurePSIAdvanced_max { get; set; }
        /// <summary>
        /// Control and switch readings from here on are doubles like every other value; no member
        /// of this class converts them to bools or enums.
        /// </summary>
        public double Horn { get; set; }
        public double Horn_min { get; set; }
        public double Horn_max { get; set; }
        public double Regulator { get; set; }
        public double Regulator_min { get; set; }
        public double Regulator_max { get; set; }
        /// <summary>
        /// Stored only; TrainSimulatorManager derives no gear or direction from it and reports Gear
        /// as unsupported.
        /// </summary>
        public double Reverser { get; set; }
        public double Reverser_min { get; set; }
        public double Reverser_max { get; set; }
        public double SimpleChangeDirection { get; set; }
        public double SimpleChangeDirection_min { get; set; }
        public double SimpleChangeDirection_max { get; set; }
        public double SimpleThrottle { get; set; }
        public double SimpleThrottle_min { get; set; }
        public double SimpleThrottle_max { get; set; }
        public double EngineBrakeControl { get; set; }
        public double EngineBrakeControl_min { get; set; }
        public double EngineBrakeControl_max { get; set; }
        public double EngineBrakeHandle { get; set; }
        public double EngineBrakeHandle_min { get; set; }
        public double EngineBrakeHandle_max { get; set; }
        public double EngineBrakeSound { get; set; }
        public double EngineBrakeSound_min { get; set; }
        public double EngineBrakeSound_max { get; set; }
        public double TrainBrakeControl { get; set; }
        public double TrainBrakeControl_min { get; set; }
        public double TrainBrakeControl_max { get; set; }
        public double VirtualBrake { get; set; }
        public double VirtualBrake_min { get; set; }
        public double VirtualBrake_max { get; set; }
        public double VirtualThrottle { get; set; }
        public double VirtualThrottle_min { get; set; }
        public double VirtualThrottle_max { get; set; }
        public double DynamicBrake { get; set; }
        public double DynamicBrake_min { get; set; }
        public double DynamicBrake_max { get; set; }
        /// <summary>
        /// Used for speed whenever it is nonzero, so a packet carrying both speedometers is read in
        /// km/h.
        /// </summary>
        public double SpeedometerKMH { get; set; }
        public double SpeedometerKMH_min { get; set; }
        public double SpeedometerKMH_max { get; set; }
        /// <summary>
        /// Read only when SpeedometerKMH is exactly 0, then multiplied by 1.609344.
        /// </summary>
        public double SpeedometerMPH { get; set; }
        public double SpeedometerMPH_min { get; set; }
        public double SpeedometerMPH_max { get; set; }
        public double Wipers { get; set; }
        public double Wipers_min { get; set; }
        public double Wipers_max { get; set; }
        public double EmergencyBrake { get; set; }
        public double EmergencyBrake_min { get; set; }
        public double EmergencyBrake_max { get; set; }
        public double Startup { get; set; }
        public double Startup_min { get; set; }
        public double Startup_max { get; set; }
        public double HandBrake { get; set; }
        public double HandBrake_min { get; set; }
        public double HandBrake_max { get; set; }
        public double Sander { get; set; }
        public double Sander_min { get; set; }
        public double Sander_max { get; set; }
        public double Bell { get; set; }
        public double Bell_min { get; set; }
        public double Bell_max { get; set; }
        public double CabLight { get; set; }
        public double CabLight_min { get; set; }
        public double CabLight_max { get; set; }
        public double DitchLights { get; set; }
        public double DitchLights_min { get; set; }
        public double DitchLights_max { get; set; }
        public double StepsLight { get; set; }
        public double StepsLight_min { get; set; }
        public double StepsLight_max { get; set; }
        public double NumberLights { get; set; }
        public double NumberLights_min { get; set; }
        public double NumberLights_max { get; set; }
        public double GaugeLights { get; set; }
        public double GaugeLights_min { get; set; }
        public double GaugeLights_max { get; set; }
        /// <summary>
        /// door_front and door_back keep lower-case names; case-insensitive matching fills them
        /// from either spelling of the key.
        /// </summary>
        public double door_front { get; set; }
        public double door_front_min { get; set; }
        public double door_front_max { get; set; }
        public double door_back { get; set; }
        public double door_back_min { get; set; }
        public double door_back_max { get; set; }
        public double WindowLeft { get; set; }
        public double WindowLeft_min { get; set; }
        public double WindowLeft_max { get; set; }
        public double WindowRight { get; set; }
        public double WindowRight_min { get; set; }
        public double WindowRight_max { get; set; }
        public double WindowRightExt { get; set; }
        public double WindowRightExt_min { get; set; }
        public double WindowRightExt_max { get; set; }
        public double WindowLeftExt { get; set; }
        public double WindowLeftExt_min { get; set; }
        public double WindowLeftExt_max { get; set; }
        public double DoorFrontExt { get; set; }
        public double DoorFrontExt_min { get; set; }
        public double DoorFrontExt_max { get; set; }
        public double DoorRearExt { get; set; }
        public double DoorRearExt_min { get; set; }
        public double DoorRearExt_max { get; set; }
        public double PCSstate { get; set; }
        public double PCSstate_min { get; set; }
        public double PCSstate_max { get; set; }
        public double BrakeDifficulty { get; set; }
        public double BrakeDifficulty_min { get; set; }
        public double BrakeDifficulty_max { get; set; }
        public double DrivingMode { get; set; }
        public double DrivingMode_min { get; set; }
        public double DrivingMode_max { get; set; }
        public double TrainBrakeSound { get; set; }
        public double TrainBrakeSound_min { get; set; }
        public double TrainBrakeSound_max { get; set; }
        public double SunVisors { get; set; }
        public double SunVisors_min { get; set; }
        public double SunVisors_max { get; set; }
        public double ExteriorSounds { get; set; }
        public double ExteriorSounds_min { get; set; }
        public double ExteriorSounds_max { get; set; }
        /// <summary>
        /// Position is kept as separate doubles and is not used for speed, heading or orientation,
        /// which the manager reports as 0.
        /// </summary>
        public double TrainLatitude { get; set; }
        public double TrainLatitude_min { get; set; }
        public double TrainLatitude_max { get; set; }
        public double TrainLongitude { get; set; }
        public double TrainLongitude_min { get; set; }
        public double TrainLongitude_max { get; set; }
        /// <summary>
        /// Passed straight through as the current fuel, with FuelLevel_max as the capacity; no unit
        /// conversion is applied.
        /// </summary>
        public double FuelLevel { get; set; }
        public double FuelLevel_min { get; set; }
        public double FuelLevel_max { get; set; }
        public double IsInTunnel { get; set; }
        public double IsInTunnel_min { get; set; }
        public double IsInTunnel_max { get; set; }
        /// <summary>
        /// Stored only; the manager reports orientation as 0 regardless of these values.
        /// </summary>
        public double Gradient { get; set; }
        public double Gradient_min { get; set; }
        public double Gradient_max { get; set; }
        public double Heading { get; set; }
        public double Heading_min { get; set; }
        public double Heading_max { get; set; }
        /// <summary>
        /// Time of day arrives as three separate numbers, and nothing here combines them into a
        /// TimeSpan.
        /// </summary>
        public double Timeofdayhours { get; set; }
        public double Timeofdayhours_min { get; set; }
        public double Timeofdayhours_max { get; set; }
        public double Timeofdayminutes { get; set; }
        public double Timeofdayminutes_min { get; set; }
        public double Timeofdayminutes_max { get; set; }
        public double Timeofdaysecond { get; set; }
        public double Timeofdaysecond_min { get; set; }
        public double Timeofdaysecond_max { get; set; }
        /// <summary>
        /// A null LocoEngineName makes TrainSimulatorManager treat the game as not running;
        /// LocoProvider and LocoProduct are never checked.
        /// </summary>
        public string LocoProvider { get; set; }
        public string LocoEngineName { get; set; }
        public string LocoProduct { get; set; }

        /// <summary>
        /// The initializer gives objects built directly, such as the manager's data sample, an
        /// empty map. The reader replaces it with a map of the whole JSON, where Newtonsoft stores
        /// numbers as long or double, text as string, and nested objects as JObject.
        /// </summary>
        public Dictionary<string, object> TelemeryEntries { get; set; } = new Dictionary<string, object>();
    }
}
