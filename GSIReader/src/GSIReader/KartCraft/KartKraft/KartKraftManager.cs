/*
 * Exposes KartKraft telemetry from KartKraftReader to the game-data layer. The GD_ members read
 * sections of the latest KartKraftData with null-conditional access and fall back to 0 when a
 * section is missing. Speed is scaled from m/s to km/h, and pedals are multiplied by 100. Pause is
 * inferred from the packet timestamp: IsGamePaused tracks when it last changed in two fields, so
 * it relies on being called repeatedly. Wheel rumble is set for each wheel from the surface that
 * wheel reports.
 */
using System;
using GameReaderCommon;
using Feedback = GameReaderCommon.Feedback;
using GSIReader.KartCraft;

namespace GSIReader.KartCraft.KartKraft
{
    public class KartKraftManager : SimpleGameManagerBase<KartKraftData, KartKraftReader>, IUDPGame
    {
        /// <summary>
        /// Holds the time the packet timestamp was last seen to change, paired with oldTimeStamp,
        /// the timestamp seen on the previous IsGamePaused call.
        /// </summary>
        DateTime lastActivity;
        double oldTimeStamp;

        public KartKraftManager()
        {
        }

        public IDisposable GetNewReader(int port)
        {
            return new KartKraftReader(port);
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            Feedback.FeedbackCapabilities capabilities = new Feedback.FeedbackCapabilities();
            capabilities.Brake = true;
            capabilities.Gear = true;
            capabilities.RPM = true;
            capabilities.Speed = true;
            capabilities.YawPitchRoll = true;
            capabilities.Coordinates = true;
            capabilities.WheelsRumble = true;
            return capabilities;
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Rumble is only set while moving above 1 km/h with a previous sample and wheel data, so
            // a stationary kart gets no surface effects.
            bool hasMotion = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null && NewData.Raw.Motion?.WheelsArray != null;
            Feedback.FeedbackData feedback = new Feedback.FeedbackData() { DefaultMaxSpeed = 30 };
            if (hasMotion)
            {
                // Up to four wheels are read; a shorter WheelsArray leaves the remaining wheels unset.
                for (int a = 0; a < Math.Min(4, NewData.Raw.Motion.WheelsArray.Count); a++)
                {
                    // Kerb, grass, gravel and sand give full rumble of 1; every other surface
                    // gives 0.
                    if (NewData.Raw.Motion.WheelsArray[a].Surface == global::KartKraft.Surface.Kerb ||
                    NewData.Raw.Motion.WheelsArray[a].Surface == global::KartKraft.Surface.Grass ||
                    NewData.Raw.Motion.WheelsArray[a].Surface == global::KartKraft.Surface.Gravel ||
                    NewData.Raw.Motion.WheelsArray[a].Surface == global::KartKraft.Surface.Sand)
                    {
                        feedback.WheelRumble[a] = 1;
                    }
                    else
                    {
                        feedback.WheelRumble[a] = 0;
                    }
                }
            }
            return feedback;
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        public override double GD_OrientationPitch()
        {
            return NewData.Raw.Motion?.Pitch ?? 0;
        }

        public override double GD_OrientationRoll()
        {
            return NewData.Raw.Motion?.Roll ?? 0;
        }

        public override double GD_OrientationYaw()
        {
            return NewData.Raw.Motion?.Yaw ?? 0;
        }

        protected override double GD_SpeedKmh()
        {
            // Dash speed is in m/s, so 10 m/s gives 36 km/h; a missing Dash gives 0.
            return (NewData.Raw.Dash?.Speed ?? 0) * 3.6;
        }
        /// <summary>
        /// 0 is neutral and -1 is reverse; any other value prints as its number. GD_Gear passes 0
        /// when Dash is missing, so that case shows as "N".
        /// </summary>
        public static string GetGear(int gear)
        {
            switch (gear)
            {
                case 0:
                    return "N";
                case -1:
                    return "R";
                default:
                    return gear.ToString();

            }
        }
        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Dash?.Gear ?? 0);
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Dash?.Rpm ?? 0;
        }

        protected override double GD_Brake()
        {
            // Brake and throttle are multiplied by 100 to give percent, so 0.5 becomes 50.
            return (NewData.Raw.Dash?.Brake ?? 0) * 100;
        }

        protected override double GD_Throttle()
        {
            return (NewData.Raw.Dash?.Throttle ?? 0) * 100;
        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            return 0;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.Dash?.Pos ?? 0;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Lap and session times are given in seconds.
            return TimeSpanFromSeconds(NewData.Raw.Dash?.BestLap ?? 0);
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpanFromSeconds(NewData.Raw.Session?.TimeLeft ?? 0);
        }

        protected override int GD_TotalLaps()
        {
            return NewData.Raw.Session?.TotalLaps ?? 0;
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            // Returns the configured maximum RPM when a VehicleConfig section is present,
            // otherwise 0.
            return NewData.Raw.VehicleConfig?.RpmMax ?? 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Dash?.CurrentLap ?? 0);
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.Dash?.LapCount ?? 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Dash?.LastLap ?? 0);
        }

        public override KartKraftData GetDataSample()
        {
            // Only Motion and Dash are created, so Session and VehicleConfig stay null in the
            // sample.
            KartKraftData sample = new KartKraftData
            {
                Motion = new KKMotion(),
                Dash = new KKDash(),
            };
            return sample;
        }

        public override bool IsGameInRace()
        {
            // In race whenever the reader runs; pause detection is handled separately.
            return datareader.IsRunning;
        }

        protected override KartKraftData GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Any change in timestamp counts as activity, and more than 2 seconds without one
            // reports a pause. Because lastActivity starts at DateTime's default value, the first
            // call reports paused unless the timestamp already differs from 0.
            if (datareader.LatestData.Timestamp != oldTimeStamp)
                lastActivity = DateTime.Now;
            oldTimeStamp = datareader.LatestData.Timestamp;
            return (DateTime.Now - lastActivity).TotalSeconds > 2;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }
    }
}
