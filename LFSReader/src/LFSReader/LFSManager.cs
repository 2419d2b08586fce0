using GameReaderCommon;
using GameReaderCommon.Feedback;
using InSimDotNet.Out;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Remoting.Messaging;

namespace LFSReader
{
    /// <summary>
    /// Uses LFSData as the data type and OutGaugeDataReader as the reader. The inherited
    /// `datareader` holds the OutGauge reader, and the OutSim reader is kept in the OutSim property
    /// of this class.
    /// </summary>
    [GameInstallManager(typeof(LFSManagerInstaller))]
    public class LFSManager : GameManagerBase<LFSData, OutGaugeDataReader>, IUDPGame
    {
        /// <summary>
        /// Returned as they stand by GD_Sector1Time and GD_Sector2Time, so those report null while
        /// these are unset.
        /// </summary>
        private TimeSpan? Sector1, Sector2;

        /// <summary>
        /// The last IS_LAP received. It is cleared by IS_RST, and on every running check while
        /// InSim is disconnected, so lap fields never come from a dead connection.
        /// </summary>
        public InSimDotNet.Packets.IS_LAP LastIsLap { get; private set; }

        /// <summary>
        /// A single InSim client, created once in the constructor and reused for every later
        /// Initialize attempt in CheckGameRunning. Its bound handlers write LastIsLap and
        /// LastIsSta.
        /// </summary>
        private InSimDotNet.InSim insim;


        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 without a NotAvailable mark.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return 0;
        }

        public override int GD_TurnIndicatorLeft()
        {
            // When DL_SIGNAL_ANY is set, both the left and right indicators report 1.
            return (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_L) || NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_ANY)) ? 1 : 0;
        }

        /// <summary>
        /// Mirrors the left indicator, with DL_SIGNAL_R in place of DL_SIGNAL_L, so DL_SIGNAL_ANY
        /// lights both sides.
        /// </summary>
        public override int GD_TurnIndicatorRight()
        {
            return (NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_R) || NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_SIGNAL_ANY)) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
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

        /// <summary>
        /// Always false, so menus are never told apart from driving.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }


        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }


        /// <summary>
        /// Builds the InSim client and makes one connection attempt. Neither UDP reader is created
        /// here, so UDPPort must be set before any data is read or Exit is called.
        /// </summary>
        public LFSManager() : base()
        {
            insim = new InSimDotNet.InSim();
            // Handlers are bound before Initialize so that packets arriving straight after
            // connecting are not missed.
            insim.Bind<InSimDotNet.Packets.IS_LAP>(
                (insim, packet) => { LastIsLap = packet; });

            // Each IS_STA replaces the cached state packet read by GD_TotalLaps and attached by
            // GetNewRawData.
            insim.Bind<InSimDotNet.Packets.IS_STA>(
                (insim, packet) => { LastIsSta = packet; });
            insim.Bind<InSimDotNet.Packets.IS_RST>(
                (insim, packet) =>
                {
                    // IS_RST starts a new race, so the lap and race-lap data from the previous
                    // race are dropped.
                    LastIsLap = null;
                    LastIsSta = null;
                });
            // The game may not be running yet. A failure here is swallowed, and CheckGameRunning
            // retries every 10 seconds.
            try
            {
                insim.Initialize(new InSimDotNet.InSimSettings { Host = "127.0.0.1", Port = 29999, Admin = string.Empty });
            } catch (Exception ex)
            {

            }
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        /// <summary>
        /// Always throws NotSupportedException. In this class, readers are created only by the
        /// UDPPort setter.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Setting the port rebuilds both readers: OutGauge on the value and OutSim on the value +
        /// 1. For example, 30000 uses 30000 and 30001. The forward targets held by the old OutGauge
        /// reader carry over.
        /// </summary>
        public override int UDPPort
        {
            set
            {
                // Starts as an empty list, so the first set, which has no old reader, gives the
                // new readers an empty forward list.
                var forwardTargets = new List<IPEndPoint>();
                if (datareader != null)
                {
                    forwardTargets = datareader.outGauge.ForwardTargets;
                    // The old reader is disposed before the new one binds, so the same port can be
                    // taken again.
                    datareader.Dispose();
                }
                var outSimForwardTargets = new List<IPEndPoint>();
                if (OutSim != null)
                {
                    outSimForwardTargets = OutSim.outSim.ForwardTargets;
                    // Disposed before a new OutSim reader binds value + 1, for the same reason as
                    // the OutGauge reader above.
                    OutSim.Dispose();

                }
                // For value 30000, OutGauge listens on 30000 and OutSim on 30001.
                datareader = new OutGaugeDataReader(value);
                OutSim = new OutSimDataReader(value + 1);
                datareader.outGauge.ForwardTargets = forwardTargets;
                // Both readers receive the list instance taken from the old OutGauge reader, so
                // afterwards they share one list.
                OutSim.outSim.ForwardTargets = forwardTargets;
            }
            get
            {
                // The setter must have run first, because datareader is null until then.
                return datareader.Port;
            }
        }

        /// <summary>
        /// The getter returns only the OutGauge list. After either setter runs, the OutSim reader
        /// holds the same instance.
        /// </summary>
        public override List<IPEndPoint> UDPForwardTargets
        {
            get
            {
                return datareader.outGauge.ForwardTargets;
            }
            set
            {
                // Both readers get the same list instance, so an edit to it reaches both.
                datareader.outGauge.ForwardTargets = value;
                OutSim.outSim.ForwardTargets = value;
            }
        }

        /// <summary>
        /// The OutSim reader on UDPPort + 1. It is null until UDPPort is set, and GetNewRawData,
        /// Exit and UDPForwardTargets use it, so they need that setter to have run.
        /// </summary>
        OutSimDataReader OutSim { get; set; }
        /// <summary>
        /// The latest IS_STA, written by the InSim handler and cleared on IS_RST. Unlike LastIsLap,
        /// its setter is public, and CheckGameRunning does not clear it while InSim is down.
        /// </summary>
        public InSimDotNet.Packets.IS_STA LastIsSta { get; set; }

        /// <summary>
        /// Expects UDPPort to have been set, so that both readers exist.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
            OutSim.Dispose();
        }

        /// <summary>
        /// Returns an LFSData from its parameterless constructor, with no OutGauge, OutSim or InSim
        /// data attached.
        /// </summary>
        public override LFSData GetDataSample()
        {
            return new LFSData();
        }

        /// <summary>
        /// Maps the raw gear to text: 0 gives "R", 1 gives "N", and n gives n - 1. For example, 3
        /// gives "2".
        /// </summary>
        public string GetGear(int gear)
        {
            switch (gear)
            {
                case 0:
                    return "R";
                case 1:
                    return "N";
                // Negative input also lands here, so -1 gives "-2".
                default:
                    return (gear - 1).ToString();
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check that finds InSim down retries at once.
        /// </summary>
        private DateTime lastInsimAttempt;
        /// <summary>
        /// True while OutGauge data is fresh. While the game runs without InSim, it retries the
        /// InSim connection at most every 10 seconds.
        /// </summary>
        private bool CheckGameRunning()
        {
            // The result comes from the OutGauge reader alone, and InSim state never changes it.
            // `datareader` is null until UDPPort is set, so that setter must run first.
            bool isRunning = datareader.IsRunning;
            if (isRunning)
            {
                if (!insim.IsConnected)
                {
                    // Attempt insim again after 10 seconds
                    if ((DateTime.Now - lastInsimAttempt).TotalSeconds > 10)
                    {
                        // Stamped before Initialize, so a throwing attempt still waits the full 10
                        // seconds before the next one.
                        lastInsimAttempt = DateTime.Now;
                        try
                        {
                            // A failure is ignored, and the next attempt comes from a later check
                            // once 10 seconds have passed.
                            insim.Initialize(new InSimDotNet.InSimSettings { Host = "127.0.0.1", Port = 29999, Admin = string.Empty });
                        }
                        catch
                        {

                        }
                    }
                    // Lap data is dropped on every call while InSim is down, even between retries.
                    LastIsLap = null;
                }
            }
            return isRunning;
        }

        /// <summary>
        /// Reads the reader's latest sample directly rather than NewData. It returns false when
        /// that sample is null.
        /// </summary>
        public override bool IsGameInRace()
        {
            // Counts as in race once fresh OutGauge data shows a nonzero engine temperature, speed
            // or throttle.
            return datareader.LatestData != null && (datareader.LatestData.EngTemp > 0 || datareader.LatestData.Speed != 0 || datareader.LatestData.Throttle != 0);
        }

        /// <summary>
        /// 1 while the ABS dash light flag is set, 0 otherwise.
        /// </summary>
        protected override int GD_ABSActive()
        {
            return NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_ABS) ? 1 : 0;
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

        protected override double GD_Brake()
        {
            // The raw pedal value is multiplied by 100. A value of 0.5 gives 50.
            return NewData.Raw.Brake * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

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

        protected override double[] GD_CarCoordinates()
        {
            // Each axis is divided by 65536. X and Z are negated, and Y and Z swap places. For
            // example, a raw X of 131072 gives -2.
            return new double[] { -NewData.Raw.Pos.X / 65536.0, -NewData.Raw.Pos.Z / 65536.0, NewData.Raw.Pos.Y / 65536.0 };
        }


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

        protected override string GD_CarModel()
        {
            return NewData.Raw.Car;
        }

        /// <summary>
        /// The raw clutch value times 100, so 0.4 gives 40.
        /// </summary>
        protected override double GD_Clutch()
        {
            return NewData.Raw.Clutch * 100;
        }

        /// <summary>
        /// 0 when no IS_LAP is attached, such as before the first lap, after IS_RST or while InSim
        /// is down.
        /// </summary>
        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.LapData?.LapsDone ?? 0;
        }

        /// <summary>
        /// For example, a total time of 95 s with a last IS_LAP ETime of 60 s gives 35 s.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            // Total time minus the elapsed time from the last IS_LAP. With no IS_LAP, this is the
            // total time itself.
            return NewData.Raw.Time - (NewData.Raw.LapData?.ETime ?? TimeSpan.Zero);
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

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

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        /// <summary>
        /// Returns the Sector1 field as it stands, null while unset.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return Sector1;
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return Sector2;
        }

        protected override double GD_Fuel()
        {
            // Scaled by 100 to match GD_MaxFuel's 100. A raw value of 0.25 gives 25.
            return NewData.Raw.Fuel * 100;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Gear);
        }

        /// <summary>
        /// Both in-pit values come from the pit-speed light, so they cannot tell the pit box from
        /// the pit lane.
        /// </summary>
        protected override int GD_IsInPit()
        {
            return NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_PITSPEED) ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_PITSPEED) ? 1 : 0;
        }

        /// <summary>
        /// LTime from the attached IS_LAP, or zero when none is attached.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return NewData.Raw.LapData?.LTime ?? TimeSpan.Zero;
        }

        /// <summary>
        /// A fixed 100, the full scale for GD_Fuel, so a raw fuel value of 1 reaches it.
        /// </summary>
        protected override double GD_MaxFuel()
        {
            return 100;
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override double GD_OilPressure()
        {
            // Multiplied by 14.5038. A raw value of 2 gives about 29.0.
            return NewData.Raw.OilPressure * 14.5038;
        }

        /// <summary>
        /// The OutGauge oil temperature, passed through unscaled.
        /// </summary>
        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemp;
        }

        protected override int GD_PitLimiterOn()
        {
            // Reuses the pit-speed light, so the limiter, in-pit and in-pit-lane values always
            // agree.
            return GD_IsInPit();
        }

        /// <summary>
        /// Always 1, whatever the rest of the field is doing.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position()
        {
            return 1;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        /// <summary>
        /// The raw RPM, passed through unscaled.
        /// </summary>
        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        protected override double GD_SpeedKmh()
        {
            // Multiplied by 3.6. A raw value of 10 gives 36.
            return NewData.Raw.Speed * 3.6;
        }

        /// <summary>
        /// 1 while the traction-control dash light flag is set, 0 otherwise.
        /// </summary>
        protected override int GD_TCActive()
        {
            return NewData.Raw.ShowLights.HasFlag(InSimDotNet.Out.DashLightFlags.DL_TC) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        /// <summary>
        /// The raw throttle times 100, so 0.8 gives 80.
        /// </summary>
        protected override double GD_Throttle()
        {
            return NewData.Raw.Throttle * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            // 0 until an IS_STA has arrived, and again after IS_RST.
            return LastIsSta?.RaceLaps ?? 0;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        /// <summary>
        /// The track from the attached IS_STA. It is null when no IS_STA is attached, since the
        /// null-conditional stops there.
        /// </summary>
        [NotAvailable]
        protected override string GD_TrackName()
        {
            return NewData.Raw.StatusData?.Track;
        }

        /// <summary>
        /// The raw turbo value, passed through unscaled.
        /// </summary>
        protected override double GD_Turbo()
        {
            return NewData.Raw.Turbo;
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
        /// The inner, middle and outer zones of each tyre all return that tyre's single
        /// temperature, which is 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return GD_TyreTemperatureFrontRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return GD_TyreTemperatureRearLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return GD_TyreTemperatureRearRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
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
        /// Reports the OutGauge engine temperature, the same field IsGameInRace checks for a
        /// nonzero value.
        /// </summary>
        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.EngTemp;
        }

        /// <summary>
        /// Each call builds a new LFSData that holds references to the packets as they are at that
        /// moment. A later IS_RST nulls the properties but leaves the packets already attached to
        /// earlier samples in place.
        /// </summary>
        protected override LFSData GetNewRawData()
        {
            // Returns null while OutGauge data is missing or more than 3 seconds old. The OutSim
            // part can still be null when OutGauge is present.
            if (datareader.LatestData == null)
                return null;

            // Attaches the most recent InSim packets as they are at this moment. Either one may be
            // null.
            return new LFSData(datareader.LatestData, OutSim.LatestData)
            {
                LapData = LastIsLap,
                StatusData = LastIsSta,
            };
        }

        /// <summary>
        /// Coordinates, YawPitchRoll and AngularVelocity are set true to match GD_CarCoordinates,
        /// the orientation overrides and GD_FeedbackData. Wheel, slip, suspension and gear-grinding
        /// data are set false.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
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
        }

        /// <summary>
        /// Copies the three angular velocity axes from the raw sample unscaled and fixes
        /// DefaultMaxSpeed at 150. Other FeedbackData members keep their defaults.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData
            {
                AngularVelocityX = NewData.Raw.AngVel.X,
                AngularVelocityY = NewData.Raw.AngVel.Y,
                AngularVelocityZ = NewData.Raw.AngVel.Z,
                DefaultMaxSpeed = 150
            };
        }

        /// <summary>
        /// Converts radians from the raw sample to degrees, so 0.5 rad gives about 28.6.
        /// </summary>
        public override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Pitch);
        }

        public override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Roll);
        }

        /// <summary>
        /// For example, a heading of 1.5708 rad gives about -90.
        /// </summary>
        public override double GD_OrientationYaw()
        {
            // Yaw is the heading negated.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Heading);
        }

        /// <summary>
        /// Always false, so pauses are never detected.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Delegates to CheckGameRunning, so each running check can also start an InSim reconnect
        /// attempt and clear LastIsLap.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return CheckGameRunning();
        }

        /// <summary>
        /// Does nothing, because GetNewRawData already assembles each sample before the GD_
        /// overrides read it.
        /// </summary>
        protected override void PreParseData()
        {
        }
    }
}
