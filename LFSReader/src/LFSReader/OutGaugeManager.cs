/*
 * Adapts OutGauge dashboard packets from InSimDotNet to the manager base's game-data getters. An
 * OutGaugeDataReader is bound to the port given through UDPPort, and its LatestData holds the most
 * recent packet. GetNewRawData wraps that packet, and each GD_ method reads NewData.Raw. A getter
 * either scales a value (fractions to percent, speed to km/h, pressure to psi) or tests a
 * dash-light flag. Values the packets do not carry return 0, null, an empty string or
 * TimeSpan.Zero, and most of these getters are marked NotAvailable.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using InSimDotNet.Out;
using System;
using System.Collections.Generic;
using System.Net;

namespace LFSReader
{
    public class OutGaugeManager : GameManagerBase<OutGaugeEventArgsEx, OutGaugeDataReader>, IUDPGame
    {
        #region Not used data

        [NotAvailable]
        protected override double GD_Handbrake() => 0;

        protected override int GD_MaxGears() => 0;

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

        /// <summary>
        /// A packet with only DL_SIGNAL_ANY set reports 1 here and in GD_TurnIndicatorRight, so
        /// both sides light at once.
        /// </summary>
        public override int GD_TurnIndicatorLeft()
        {
            if (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_L) ||
                NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_ANY))
                return 1;

            return 0;
        }

        /// <summary>
        /// Same test as the left indicator, with DL_SIGNAL_R in place of DL_SIGNAL_L.
        /// </summary>
        public override int GD_TurnIndicatorRight()
        {
            if (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_R) ||
                NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_ANY))
                return 1;

            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;

        protected override bool IsGameInMenus() => false;

        public OutGaugeManager()
        {
        }

        [NotAvailable]
        protected override double GD_TrackLength() => 0;
        /// <summary>
        /// Yaw/pitch/roll, coordinates and angular velocity are flagged as available, but the
        /// orientation getters below return 0 and GD_CarCoordinates returns null.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            var capabilities = new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = false,
                WheelsSlip = false,
                YawPitchRoll = true,
                Coordinates = true,
                AngularVelocity = true
            };

            return capabilities;
        }
        /// <summary>
        /// Returns a default FeedbackData with no fields set, unlike the RBR manager, which sets a
        /// default maximum speed.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData();
        }

        [NotAvailable]
        public override double GD_OrientationPitch() => 0;
        [NotAvailable]
        public override double GD_OrientationRoll() => 0;
        [NotAvailable]
        public override double GD_OrientationYaw() => 0;

        #endregion
        #region Own SimHub methods

        /// <summary>
        /// Each assignment replaces the reader, so changing the port rebinds the listener while
        /// keeping any configured forward targets.
        /// </summary>
        public override int UDPPort
        {
            set
            {
                // Stays an empty list on the first assignment, when no reader exists yet to copy
                // targets from.
                var forwardTargets = new List<IPEndPoint>();
                if (datareader != null)
                {
                    // The old reader is disposed before the new one is created, so both never hold
                    // a reader at once. The forward list is read before it is disposed.
                    forwardTargets = datareader.outGauge.ForwardTargets;
                    datareader.Dispose();
                }

                datareader = new OutGaugeDataReader(value);
                datareader.outGauge.ForwardTargets = forwardTargets;
            }
            // Reports the port of the current reader rather than a stored value, so it reflects
            // the last value set.
            get => datareader.Port;
        }

        /// <summary>
        /// Disposes the reader created by the last UDPPort assignment.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
        }

        public override OutGaugeEventArgsEx GetDataSample()
        {
            return new OutGaugeEventArgsEx();
        }

        /// <summary>
        /// Raw gears are offset by one: 0 maps to "R", 1 to "N", and 3 to "2".
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == 0) return "R";
            if (gear == 1) return "N";
            return (gear - 1).ToString();
        }

        /// <summary>
        /// Determines game is running ( on track, not in menus )
        /// </summary>
        /// <returns></returns>
        public override bool IsGameInRace()
        {
            // Not in race when no packet has arrived, or when engine temperature is at or below 0
            // while speed and throttle are both exactly 0. A parked car with a warm engine
            // therefore still counts as in race.
            if ((datareader.LatestData == null) ||
               (datareader.LatestData.EngTemp <= 0 &&
                datareader.LatestData.Speed == 0 &&
                datareader.LatestData.Throttle == 0))
                return false;
            return true;
        }

        #endregion
        #region Game manager data
        /// <summary>
        /// 1 while the ABS dash light is lit, 0 otherwise; the other light-based getters below
        /// follow the same pattern.
        /// </summary>
        protected override int GD_ABSActive() => (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_ABS) ? 1 : 0);

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        [NotAvailable]
        protected override double GD_AirTemperature() => 0;

        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest() => TimeSpan.Zero;

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime() => TimeSpan.Zero;

        /// <summary>
        /// The packet carries brake as a fraction, so 0.25 becomes 25.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.Brake * 100;

        [NotAvailable]
        protected override double? GD_BrakeBias() => null;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight() => 0;

        protected override double[] GD_CarCoordinates() => null;

        [NotAvailable]
        protected override double GD_CarDamage1() => 0;

        [NotAvailable]
        protected override double GD_CarDamage2() => 0;

        [NotAvailable]
        protected override double GD_CarDamage3() => 0;

        [NotAvailable]
        protected override double GD_CarDamage4() => 0;

        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        protected override string GD_CarModel() => NewData.Raw.Car;

        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;

        [NotAvailable]
        protected override int GD_CompletedLaps() => 0;

        /// <summary>
        /// Passes the packet's Time through unchanged as the lap time; no lap boundary is tracked
        /// here.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => NewData.Raw.Time;

        [NotAvailable]
        protected override int GD_CurrentSectorIndex() => 0;

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0;

        [NotAvailable]
        protected override int GD_Flag_Black() => 0;

        [NotAvailable]
        protected override int GD_Flag_Blue() => 0;

        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;

        [NotAvailable]
        protected override int GD_Flag_White() => 0;

        [NotAvailable]
        protected override int GD_Flag_Yellow() => 0;

        [NotAvailable]
        protected override int GD_Flag_Green() => 0;

        TimeSpan? Sector1 = null;
        TimeSpan? Sector2 = null;


        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time() => Sector1;
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time() => Sector2;

        /// <summary>
        /// Fuel arrives as a fraction and is scaled to a percentage of the fixed GD_MaxFuel of 100,
        /// so 0.4 reads as 40 out of 100.
        /// </summary>
        protected override double GD_Fuel() => NewData.Raw.Fuel * 100;

        protected override string GD_Gear() => GetGear(NewData.Raw.Gear);

        /// <summary>
        /// In pit and in pit lane both come from the pit-speed-limiter light, so they always agree.
        /// </summary>
        protected override int GD_IsInPit() => (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_PITSPEED) ? 1 : 0);

        protected override int GD_IsInPitLane() => (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_PITSPEED) ? 1 : 0);

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime() => TimeSpan.Zero;

        protected override double GD_MaxFuel() => 100;

        [NotAvailable]
        protected override double GD_MaxRpm() => 0;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        /// <summary>
        /// Convert to PSI.
        /// </summary>
        protected override double GD_OilPressure() => NewData.Raw.OilPressure * 14.5038;

        protected override double GD_OilTemperature() => NewData.Raw.OilTemp;

        /// <summary>
        /// Reuses the pit-speed-limiter light check, so it matches GD_IsInPit and GD_IsInPitLane.
        /// </summary>
        protected override int GD_PitLimiterOn() => GD_IsInPit();

        [NotAvailable]
        protected override int GD_Position() => 1;

        [NotAvailable]
        protected override double GD_RoadTemperature() => 0;

        protected override double GD_Rpms() => NewData.Raw.RPM;

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;

        [NotAvailable]
        protected override string GD_SessionTypeName() => "";

        /// <summary>
        /// Multiplies by 3.6, the metres-per-second to km/h factor, so a raw 25 becomes 90.
        /// </summary>
        protected override double GD_SpeedKmh() => NewData.Raw.Speed * 3.6;

        protected override int GD_TCActive() => (NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_TC) ? 1 : 0);

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        [NotAvailable]
        protected override int GD_TotalLaps() => 0;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        [NotAvailable]
        protected override string GD_TrackName() => null;

        protected override double GD_Turbo() => NewData.Raw.Turbo;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearRight() => 0;

        #region Multi sensor not supported

        /// <summary>
        /// Every inner, middle and outer zone returns the single per-wheel temperature, which is 0
        /// here, so all twelve zone getters report 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner() => this.GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => this.GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter() => this.GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner() => this.GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle() => this.GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter() => this.GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner() => this.GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle() => this.GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter() => this.GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner() => this.GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle() => this.GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter() => this.GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearRight() => 0;
        #endregion

        [NotAvailable]
        protected override double GD_WaterTemperature() => NewData.Raw.EngTemp;

        /// <summary>
        /// Builds a new wrapper around the latest packet on every call; returns null until the
        /// reader has received its first packet.
        /// </summary>
        protected override OutGaugeEventArgsEx GetNewRawData()
        {
            if (datareader.LatestData == null)
                return null;

            return new OutGaugeEventArgsEx(datareader.LatestData);
        }

        protected override bool IsGamePaused() => false;

        /// <summary>
        /// Delegates to CheckGameRunning, which reads IsRunning from the current reader.
        /// </summary>
        protected override bool IsGameRunning() => CheckGameRunning();

        protected override void PreParseData()
        {
            //noting to do
        }

        bool CheckGameRunning()
        {
            return datareader.IsRunning;
        }

        #endregion
    }
}
