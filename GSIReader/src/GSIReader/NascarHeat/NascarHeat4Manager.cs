/*
 * Connects NASCAR Heat telemetry to the host's game-manager base class. The constructor creates a
 * NascarHeatReader on UDP port 11080, kills any running copy of the helper executable and starts a
 * fresh one. Each GD_ method then turns fields of the latest deserialized sample (NewData.Raw or
 * data.GameNewData.Raw) into the units the base class expects. GD_FeedbackData compares the newest
 * and previous car packets to derive per-wheel values. Exit kills the helper this instance
 * started, then disposes the reader, which closes its socket and stops its receive thread.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.UDP;
using System.Diagnostics;
using System.IO;

namespace GSIReader.NascarHeat
{
    public class NascarHeat4Manager : SimpleGameManagerBase<Telemetry, NascarHeatReader>
    {
        /// <summary>
        /// Assigned only in the constructor. It stays null if Process.Start threw or if a helper
        /// process could not be killed beforehand.
        /// </summary>
        public Process TelemetryApp { get; }

        /// <summary>
        /// SuspensionVelocity, WheelsSlip and WheelsSpeed are set to true because GD_FeedbackData
        /// fills exactly those three arrays.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = false,
                WheelsSpeed = true,
                YawPitchRoll = false
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // An earlier sample is required because suspension velocity is a difference between
            // two packets. Below 1 km/h only DefaultMaxSpeed is returned and the wheel arrays stay
            // untouched.
            bool runningNormal = data.GameRunning && (data.NewData.SpeedKmh > 1) && data.GameOldData != null;
            FeedbackData ret = new FeedbackData() { DefaultMaxSpeed = 150 };
            if (runningNormal)
            {
                // GetWheels always returns LF, RF, LR, RR, so index i refers to the same corner in
                // both arrays.
                Wheel[] newWheels = data.GameNewData.Raw.LCarPacket.GetWheels();
                Wheel[] oldWheels = data.GameOldData.Raw.LCarPacket.GetWheels();

                for (int i = 0; i < 4; i++)
                {
                    // Change in vertical pressure divided by the elapsed packet time. For example,
                    // 500 to 520 over 0.02 s gives 1000 per second. Equal packet times make the
                    // divisor zero, and double division then yields infinity or NaN.
                    ret.SuspensionVelocity[i] = (newWheels[i].wheel_vert_pressure - oldWheels[i].wheel_vert_pressure) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }

                for (int i = 0; i < 4; i++)
                {
                    ret.WheelSlip[i] = newWheels[i].wheel_slip;
                }

                for (int i = 0; i < 4; i++)
                {
                    // Divides by 2π, so a wheel speed of 62.83 becomes 10.
                    ret.WheelSpeed[i] = newWheels[i].speed / (2 * System.Math.PI);
                }

            }
            return ret;
        }

        /// <summary>
        /// Relative path, so Process.Start resolves it against the current working directory. The
        /// process name used for killing is its file name without extension.
        /// </summary>
        public virtual string TelemetryEnablerPath { get { return @"_Addons\GamePlugins\MonsterGames\MonsterGamesTelemetryEnabler.exe"; } }

        public NascarHeat4Manager()
        {
            // Port 11080 is shared with NascarHeat5Manager, which inherits this constructor
            // unchanged.
            datareader = new NascarHeatReader(11080);

            try
            {
                // Kills leftover instances and waits for each to exit, so the count check below
                // sees them gone.
                foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)))
                {
                    proc.Kill();
                    proc.WaitForExit();
                }
            }
            catch (System.Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop existing NascarHeat4 telemetry plugin : " + e.ToString());
            }
            // Starts a new helper only when none survived. If a kill failed, no helper is started
            // and TelemetryApp stays null.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TelemetryEnablerPath)).Length == 0)
            {
                try
                {
                    TelemetryApp = Process.Start(TelemetryEnablerPath);
                }
                catch (System.Exception e)
                {
                    SimHub.Logging.Current.Error("Can't stop existing NascarHeat4 telemetry plugin : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Kills only the process this manager started; a helper it did not start is left running.
        /// </summary>
        public override void Exit()
        {

            try
            {
                TelemetryApp?.Kill();
            }
            catch (System.Exception e)
            {
                SimHub.Logging.Current.Error("Can't stop NascarHeat telemetry plugin : " + e.ToString());
            }


            datareader.Dispose();
        }

        protected override double GD_SpeedKmh()
        {
            // The factor 3.6 converts m/s to km/h, so 50 becomes 180.
            return NewData.Raw.LCarPacket.speed * 3.6;
        }
        protected override string GD_Gear()
        {
            // 0 maps to "N" and -1 maps to "R". Every other value, including other negatives, is
            // shown as its number.
            int gear = NewData.Raw.LCarPacket.gear;
            if (gear == 0)
            {
                return "N";
            }
            else if (gear == -1)
            {
                return "R";
            }
            else
            {
                return gear.ToString();
            }
        }

        protected override double GD_OilTemperature()
        {
            // Fahrenheit to Celsius, so 212 becomes 100.
            return (NewData.Raw.CarComponentStatus.OilTemp - 32) * 5 / 9;
        }
        protected override double GD_Fuel()
        {
            return NewData.Raw.CarComponentStatus.FuelLiters;
        }
        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacityLiters;
        }

        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // The guard avoids dividing by a zero or negative per-lap estimate. In that case the
            // method returns 0 rather than null. Example: 40 litres at 2.5 per lap gives 16 laps.
            if (NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters > 0)
            {
                return (double)(NewData.Raw.CarComponentStatus.FuelLiters / NewData.Raw.CarComponentStatus.EstimatedFuelPerLapLiters);
            }
            else
            {
                return 0;
            }
        }


        protected override double GD_WaterTemperature()
        {
            return (NewData.Raw.CarComponentStatus.water_temp - 32) * 5 / 9;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Wear is scaled by 100, so 0.25 becomes 25. TireStatus indices 0 to 3 are read as FL,
            // FR, RL, RR.
            return NewData.Raw.CarComponentStatus.TireStatus[0].Wear * 100;
        }


        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.CarComponentStatus.TireStatus[1].Wear * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.CarComponentStatus.TireStatus[2].Wear * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.CarComponentStatus.TireStatus[3].Wear * 100;
        }

        protected override double GD_Rpms()
        {
            // Dividing by 0.92 turns 9200 into 10000, the fixed value GD_MaxRpm returns.
            return NewData.Raw.LCarPacket.Rpm / 0.92;
        }

        protected override System.TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.ElapsedLapTime, System.TimeSpan.Zero);
        }

        protected override System.TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.FastestLap, System.TimeSpan.Zero);
        }
        protected override System.TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.LastLapTime, System.TimeSpan.Zero);
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.TrackFullName;
        }

        public override FeedbackCapabilities GetFeedbackCapabilities()
        {
            return base.GetFeedbackCapabilities();
        }

        protected override double GD_MaxRpm() { return 10000; }

        /// <summary>
        /// The orientation getters return 0, consistent with YawPitchRoll being false in the
        /// capabilities.
        /// </summary>
        public override double GD_OrientationPitch() { return 0; }
        public override double GD_OrientationRoll() { return 0; }
        public override double GD_OrientationYaw() { return 0; }

        /// <summary>
        /// The nested objects are created so property paths through CarComponentStatus and
        /// LCarPacket resolve on the sample.
        /// </summary>
        public override Telemetry GetDataSample()
        {
            return new Telemetry() { CarComponentStatus = new CarComponentStatus(), LCarPacket = new TelemetryCarPacket() };
        }

        /// <summary>
        /// Always reports in race and never in menus; only the pause flag from the packet varies.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        protected override Telemetry GetNewRawData()
        {
            return datareader.LatestData;
        }
        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return data.GameNewData.Raw.IsPaused;
        }

        protected override int GD_CompletedLaps()
        {
            // CurrentLap starts the count, so lap 1 gives 0 completed laps.
            return data.GameNewData.Raw.CurrentLap - 1;
        }

        protected override double GD_Brake()
        {
            return data.GameNewData.Raw.Brake;
        }
        protected override double GD_Throttle()
        {
            return data.GameNewData.Raw.Throttle;
        }

        protected override bool IsGameRunning()
        {
            // True while a datagram was decoded within the last 10 seconds.
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }
    }
    /// <summary>
    /// Inherits all mappings, the port and the helper path without change.
    /// </summary>
    public class NascarHeat5Manager : NascarHeat4Manager
    {
        public NascarHeat5Manager()
            : base()
        {

        }
    }
}
