/*
 * Connects Train Simulator telemetry to the host's game-manager base class. The constructor
 * creates a TrainSimulatorReader on UDP port 11081, kills any running bridge process and starts a
 * new one. The GD_ methods read speed, RPM and fuel from the latest TrainSimulatorTelemetry. The
 * game counts as running once a sample carries a locomotive engine name. Exit kills the started
 * bridge and disposes the reader.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.UDP;
using System.Diagnostics;
using System.IO;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorManager : SimpleGameManagerBase<TrainSimulatorTelemetry, TrainSimulatorReader>
    {

        public virtual string TelemetryEnablerPath { get { return @"_Addons\GamePlugins\TrainSimulator\TrainSimulatorBridge.exe"; } }
        public Process TelemetryApp { get; }

        public TrainSimulatorManager()
        {
            // 11081 keeps this reader off the NASCAR port 11080, so both managers can bind at
            // once.
            datareader = new TrainSimulatorReader(11081);
            try
            {
                // Kills and awaits any leftover bridge first, so the check below can start exactly
                // one.
                foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)))
                {
                    proc.Kill();
                    proc.WaitForExit();
                }
            }
            catch (System.Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop existing TrainSimulator telemetry plugin : " + e.ToString());
            }
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)).Length == 0)
            {
                try
                {
                    TelemetryApp = Process.Start(TelemetryEnablerPath);
                }
                catch (System.Exception e)
                {
                    SimHub.Logging.Current.Error("Can't stop existing TrainSimulator telemetry plugin : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// A nonzero SpeedometerKMH wins. Otherwise SpeedometerMPH is converted, so 50 mph gives
        /// 80.47 km/h. With both at 0 the result is 0.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            if (NewData.Raw.SpeedometerKMH != 0) { return NewData.Raw.SpeedometerKMH; }
            return NewData.Raw.SpeedometerMPH * 1.609344;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }
        /// <summary>
        /// Taken from the packet, so a sample without RPM_max reports a maximum of 0.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.RPM_max;
        }
        public override void Exit()
        {

            try
            {
                TelemetryApp?.Kill();
            }
            catch (System.Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop TrainSimulator telemetry plugin : " + e.ToString());
            }


            datareader.Dispose();
        }

        /// <summary>
        /// Only these four flags are set; every other capability keeps its default.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = false,
                RPM = true,
                Speed = true
            };
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelLevel_max;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }

        public override double GD_OrientationPitch() { return 0; }
        public override double GD_OrientationRoll() { return 0; }
        public override double GD_OrientationYaw() { return 0; }

        public override TrainSimulatorTelemetry GetDataSample()
        {
            return new TrainSimulatorTelemetry();
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override TrainSimulatorTelemetry GetNewRawData()
        {
            return datareader.LatestData;
        }
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Never paused and never in menus, so running is decided only by IsGameRunning.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Depends only on the last stored sample, not on its age; before the first datagram
        /// LatestData is null and this is false.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.LatestData?.LocoEngineName != null;
        }

        protected override void PreParseData()
        {
        }
    }
}
