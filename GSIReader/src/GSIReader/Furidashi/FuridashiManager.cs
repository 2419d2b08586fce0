/*
 * Exposes Furidashi telemetry to the game-data layer; FuridashiReader decodes it from UDP, on port
 * 20782 by default. The GD_ members read the newest FuridashiPacket_GameData_B, convert angles
 * from radians to degrees and map gear numbers to labels. GD_FeedbackData also uses the previous
 * packet to derive suspension velocity. The game is treated as always in a race and never in menus
 * or paused, so the only running signal comes from the reader.
 */
using System;
using GSIReader.UDP;
using GameReaderCommon;
using Feedback = GameReaderCommon.Feedback;

namespace GSIReader.Furidashi
{
    public class FuridashiManager : SimpleGameManagerBase<FuridashiPacket_GameData_B, FuridashiReader>, IUDPGame
    {
        protected override int GD_MaxGears()
        {
            return 0;
        }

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

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        public FuridashiManager()
        {
            // The default reader listens on 20782. GetNewReader builds readers on other ports, but
            // this manager does not keep them.
            datareader = new FuridashiReader(20782);
        }

        public IDisposable GetNewReader(int port)
        {
            return new FuridashiReader(port);
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        public override double GD_OrientationYaw()
        {
            // 57.29577951308232 is 180/π, which turns radians into degrees: 1.5708 rad gives 90.
            return NewData.Raw.headings * 57.29577951308232;
        }

        public override double GD_OrientationPitch()
        {
            return NewData.Raw.pitch * 57.29577951308232;
        }

        [NotAvailable]
        public override double GD_OrientationRoll()
        {
            // Roll is negated after conversion, unlike yaw and pitch.
            return -NewData.Raw.roll * 57.29577951308232;
        }

        /// <summary>
        /// Brake and throttle are declared unavailable; wheel slip and suspension velocity match
        /// what GD_FeedbackData fills.
        /// </summary>
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            Feedback.FeedbackCapabilities capabilities = new Feedback.FeedbackCapabilities();
            capabilities.Brake = false;
            capabilities.Throttle = false;
            capabilities.RPM = true;
            capabilities.Speed = true;
            capabilities.YawPitchRoll = true;
            capabilities.WheelsSlip = true;
            capabilities.SuspensionVelocity = true;
            return capabilities;
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Motion values need the game running, a speed above 1 km/h and a previous packet,
            // because velocity is taken between two samples.
            bool hasMotion = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            Feedback.FeedbackData feedback = new Feedback.FeedbackData() { DefaultMaxSpeed = 100 };
            if (hasMotion)
            {
                // Velocity is the absolute change in suspension value per second between packets,
                // so it is never negative: a change from 0.10 to 0.13 over 0.05 s gives 0.6.
                if (data.GameOldData != null)
                    feedback.FrontLeftSuspensionVelocity =
                    Math.Abs(data.GameNewData.Raw.suspension_FL - data.GameOldData.Raw.suspension_FL) /
                    (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                else
                    feedback.FrontLeftSuspensionVelocity = 0.0;
                if (data.GameOldData != null)
                    feedback.FrontRightSuspensionVelocity =
                    Math.Abs(data.GameNewData.Raw.suspension_FR - data.GameOldData.Raw.suspension_FR) /
                    (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                else
                    feedback.FrontRightSuspensionVelocity = 0.0;
                if (data.GameOldData != null)
                    feedback.RearLeftSuspensionVelocity =
                    Math.Abs(data.GameNewData.Raw.suspension_RL - data.GameOldData.Raw.suspension_RL) /
                    (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                else
                    feedback.RearLeftSuspensionVelocity = 0.0;
                if (data.GameOldData != null)
                    feedback.RearRightSuspensionVelocity =
                    Math.Abs(data.GameNewData.Raw.suspension_RR - data.GameOldData.Raw.suspension_RR) /
                    (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                else
                    feedback.RearRightSuspensionVelocity = 0.0;
                // The single traction_loss value is copied to all four wheels.
                feedback.WheelSlip[0] = feedback.WheelSlip[1] = data.GameNewData.Raw.traction_loss;

                feedback.WheelSlip[2] = feedback.WheelSlip[3] = data.GameNewData.Raw.traction_loss;
            }
            return feedback;
        }

        protected override double GD_MaxRpm()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }

        /// <summary>
        /// An all-default packet serves as the sample.
        /// </summary>
        public override FuridashiPacket_GameData_B GetDataSample()
        {
            return default(FuridashiPacket_GameData_B);
        }

        protected override double GD_SpeedKmh()
        {
            // The raw speed value is returned unscaled as km/h.
            return NewData.Raw.speed;
        }

        public override bool IsGameInRace()
        {
            // Always true, so any received data counts as racing.
            return true;
        }

        protected override FuridashiPacket_GameData_B GetNewRawData()
        {
            return datareader.LatestData;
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
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Raw 0 is neutral and -1 is reverse; positive gears print as numbers, so 4 gives "4".
        /// </summary>
        protected override string GD_Gear()
        {
            int gear = NewData.Raw.gear;
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }
    }

}
