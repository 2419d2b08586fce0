/*
 * Defines the Farming Simulator packet. PacketBase holds the typed fields that FS19Manager reads.
 * Packet adds a dictionary of every received field and exposes each entry as a named value.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using WoteverCommon.Extensions;

namespace GSIReader.FarmingSimulator
{
    public class Packet : PacketBase, IExposable
    {
        /// <summary>
        /// Starts empty, so GetValues yields nothing for a packet whose dictionary was never
        /// filled.
        /// </summary>
        public Dictionary<string, object> Telemetry { get; set; } = new Dictionary<string, object>();

        public IEnumerable<ExposableObject> GetValues()
        {
            foreach (var item in Telemetry)
            {
                var key = item.Key;
                // Each value reads its key from whichever Packet it is given, and yields null when
                // that packet lacks the key.
                yield return new ExposableObject(key, o => (o as Packet).Telemetry.GetValueOrDefault(key, null));
            }
        }
    }

    public class PacketBase
    {
        /// <summary>
        /// Default values serialize as zero or false, while VehicleName and PluginVersion stay
        /// null; FS19Manager uses these property names as its first telemetry keys.
        /// </summary>
        public long Money { get; set; }= 0;
        public long DayTime { get; set; } = 0;
        public long PlayTime { get; set; } = 0;
        public bool IsInVehicle { get; set; } = false;
        public bool IsMotorStarted { get; set; } = false;
        public string VehicleName { get; set; }
        public long MaxRpm { get; set; } = 0;
        public long MinRpm { get; set; } = 0;
        public long Rpm { get; set; } = 0;
        public long Speed { get; set; } = 0;
        public long FuelLevel { get; set; } = 0;
        public long FuelCapacity { get; set; } = 0;
        public long MotorTemperature { get; set; } = 0;
        public bool MotorFanEnabled { get; set; } = false;
        public long CruiseControlMaxSpeed { get; set; } = 0;
        public bool CruiseControlActive { get; set; } = false;
        public long VehiclePrice { get; set; } = 0;
        public long VehicleSellPrice { get; set; } = 0;
        public string PluginVersion { get; set; }
        public bool isReverseDriving { get; set; } = false;
        public bool isReverseDirection { get; set; } = false;
        public bool leftTurnIndicator { get; set; } = false;
        public bool rightTurnIndicator { get; set; } = false;
        public bool beaconLightsActive { get; set; } = false;
    }
}
