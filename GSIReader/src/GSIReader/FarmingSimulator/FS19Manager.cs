/*
 * Supplies Farming Simulator 19 telemetry to SimpleGameManagerBase; FS19PipeReader receives that
 * telemetry as JSON over a named pipe. The constructor starts the pipe reader immediately.
 * GetNewRawData returns the reader's last packet, and the typed getters map PacketBase fields to
 * gear, speed, rpm, fuel and indicators. Telemetry key names are kept in a JSON file under
 * PluginsData. GetDataSample loads that file and builds a sample with one null entry per key. When
 * packets carry unseen keys, GetNewRawData adds them, saves the file and raises a new sample.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using WoteverCommon;

namespace GSIReader.FarmingSimulator
{
    [GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator19\install.pak")]
    public class FS19Manager : SimpleGameManagerBase<Packet, FS19PipeReader>
    {
        /// <summary>
        /// Null until GetDataSample first runs; after that the set is only extended, never
        /// reloaded.
        /// </summary>
        HashSet<string> Keys;

        public FS19Manager() : base()
        {
            datareader = new FS19PipeReader();
            datareader.Start();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Exit()
        {
            datareader.Stop();
        }
        protected override string GD_Gear()
        {
            // Reverse is checked first, so it wins over the vehicle check; any other state inside
            // a vehicle reports "1".
            if (NewData.Raw.isReverseDriving) return "R";
            if (!NewData.Raw.IsInVehicle) return "N";
            return $"1";
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Speed;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.Rpm;
        }
        protected override double GD_MaxRpm()
        {
            // Outside a vehicle a fixed 2000 is reported instead of the packet's MaxRpm.
            return NewData.Raw.IsInVehicle ? NewData.Raw.MaxRpm : 2000;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.MotorTemperature;
        }

        public override double GD_OrientationPitch() => 0;

        public override double GD_OrientationRoll() => 0;

        public override double GD_OrientationYaw() => 0;

        public override int GD_TurnIndicatorLeft() //1 = indicator on, 0 = off
        {
            return NewData.Raw.leftTurnIndicator ? 1 : 0;
        }
        public override int GD_TurnIndicatorRight() //1 = indicator on, 0 = off
        {
            return NewData.Raw.rightTurnIndicator ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }
        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacity;
        }

        #region SampleData
        public override Packet GetDataSample()
        {
            // Falls back to an empty set when the cached set is null and loading the file also
            // gives null.
            Keys = Keys ?? JsonExtensions.FromJsonFile<HashSet<string>>($@"PluginsData\{GameName()}\TelemetryKeys.json") ?? new HashSet<string>();

            if (Keys.Count == 0)
            {
                // Round-trips a default PacketBase through JSON, so the seed keys are exactly its
                // serialized property names, such as Money and FuelLevel.
                var defaults = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new PacketBase()));
                foreach (var item in defaults)
                {
                    Keys.Add(item.Key);
                }
            }

            var sample = new Packet();
            foreach (var key in Keys)
            {
                // Every key maps to null, so the sample carries names only.
                sample.Telemetry.Add(key, null);
            }

            return sample;
        }
        #endregion



        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// Loads Keys through GetDataSample when no sample was taken yet. Any key not seen before is
        /// saved to disk and published as a changed sample.
        /// </summary>
        protected override Packet GetNewRawData()
        {
            if (Keys == null) GetDataSample();
            var newKeys = false;
            // Example: if the set holds Money and Rpm and a packet also carries Gear, Gear is
            // added and newKeys becomes true.
            foreach (var key in datareader.LastData.Telemetry.Keys)
            {
                if (!Keys.Contains(key))
                {
                    Keys.Add(key);
                    newKeys = true;
                }
            }

            if (newKeys)
            {
                // Saves before raising the event so the file matches the new sample; GetDataSample
                // will not reload the file, because Keys is already set.
                Keys.ToJsonFile($@"PluginsData\{GameName()}\TelemetryKeys.json");
                RaiseDataSampleChanged(GetDataSample());
            }

            return datareader.LastData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            // LastDataReceived starts at DateTime.MinValue, so this is false until the first pipe
            // message is parsed.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds < 5;
        }

        protected override void PreParseData()
        {

        }
    }
}
