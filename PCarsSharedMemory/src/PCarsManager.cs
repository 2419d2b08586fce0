/*
 * Turns Project CARS telemetry into the game-data accessors of GameManagerBase, combining a
 * shared-memory snapshot from PCarsReader with the latest UDP packets from ProjectCarsListener.
 * The constructor starts the reader, and assigning UDPPort (re)creates the listener, whose three
 * event handlers cache the newest packet of each kind in the Last* properties. GetNewRawData
 * attaches those cached packets to every shared-memory sample, so the GD_ accessors can read both
 * sources from NewData.Raw. Player-specific values go through GetParticipantIndex, which follows
 * the viewed participant by name across samples. IsGamePaused and IsGameRunning drop the cached
 * packets, and Exit stops both sources.
 */
using GameReaderCommon;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PCarsSharedMemory.Enums;
using PCarsSharedMemory.Reader;
using Newtonsoft.Json;
using PCarsSharedMemory.Models;
using ProjectCarsListener;
using Feedback = GameReaderCommon.Feedback;

namespace PCarsSharedMemory
{
    /// <summary>
    /// State is shared between the UDP event handlers, which write the Last* properties, and sample
    /// assembly, which reads them in GetNewRawData and GD_Opponents; the pause and running checks
    /// reset them to null.
    /// </summary>
    public class PCarsManager : GameManagerBase<PCarsAPIStruct, PCarsReader>, IUDPGame
    {
        private static long lastCheck = 0;
        private static string running = null;
        /// <summary>
        /// Name of the last participant accepted through mViewedParticipantIndex in
        /// GetParticipantIndex; it stays null until that index has been trusted once and is only
        /// assigned there.
        /// </summary>
        private String oldplayerName = null;

        /// <summary>
        /// Stays null until UDPPort is first assigned, which is why the UDPPort getter and Exit use
        /// null-conditional access.
        /// </summary>
        private ProjectCarsListener.ProjectCarsListener udplistener;

        [NotAvailable]
        protected override double GD_Handbrake() => 0;

        protected override int GD_MaxGears() => NewData.Raw.mNumGears;

        /// <summary>
        /// A constant maximum of 100 is reported, while GD_ERSStored returns mBoostAmount with no
        /// scaling.
        /// </summary>
        protected override double GD_ERSMax() => 100;

        protected override double GD_ERSStored() => (NewData.Raw.mBoostAmount);

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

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

        /// <summary>
        /// Menu detection is not attempted here; this accessor returns false in every state.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        protected override double GD_TrackLength() => NewData.Raw.mTrackLength;

        /// <summary>
        /// Pitch comes from orientation index 0, yaw from index 1 and roll from index 2, each
        /// converted from radians; roll alone is negated, so 0.1 rad gives about 5.73 degrees of
        /// pitch but about -5.73 degrees of roll.
        /// </summary>
        public override double GD_OrientationPitch() => GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[0]);

        public override double GD_OrientationRoll() => -GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[2]);

        public override double GD_OrientationYaw() => (GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[1]));

        /// <summary>
        /// Shared-memory reading starts as soon as the manager is built, but no UDP data arrives
        /// until UDPPort is assigned.
        /// </summary>
        public PCarsManager() : base()
        {
            datareader = new PCarsReader();
            datareader.Start();
        }

        /// <summary>
        /// Each property holds the most recent packet of its kind, set by the listener event
        /// handlers below; they are null before the first packet and again after a pause or while
        /// the reader is not running.
        /// </summary>
        public ProjectCarsListener.Packets.sParticipantInfoStringsAdditional LastUDPParticipantInfoAdditionnal { get; private set; }
        public ProjectCarsListener.Packets.sTelemetryData LastUDPTelemetry { get; private set; }
        public ProjectCarsListener.Packets.sParticipantInfoStrings LastUPDParticipants { get; private set; }

        public override int UDPPort
        {
            // Reports 0 while no listener has been created.
            get => (udplistener?.Port) ?? 0;
            set
            {
                // An empty list is used on the first assignment, so the new listener always
                // receives a non-null forward list.
                var forward = new List<IPEndPoint>();
                if (udplistener != null)
                {
                    forward = udplistener.ForwardTargets;
                    // Handlers are detached before Dispose so the discarded listener can no longer
                    // overwrite the cached packets.
                    udplistener.ParticipantInfoStrings -= Udplistener_ParticipantInfoStrings;
                    udplistener.ParticipantInfoStringsAdditional -= Udplistener_ParticipantInfoStringsAdditional;
                    udplistener.Telemetry -= Udplistener_Telemetry;
                    udplistener.Dispose();
                }
                udplistener = new ProjectCarsListener.ProjectCarsListener(value);
                // Forward targets set on the old listener carry over to the listener on the new
                // port.
                udplistener.ForwardTargets = forward;
                udplistener.Start();
                // Handlers are attached after Start, so a packet received in between is not
                // cached.
                udplistener.ParticipantInfoStrings += Udplistener_ParticipantInfoStrings;
                udplistener.ParticipantInfoStringsAdditional += Udplistener_ParticipantInfoStringsAdditional;
                udplistener.Telemetry += Udplistener_Telemetry;
            }
        }

        /// <summary>
        /// Both accessors dereference udplistener directly, so UDPPort has to be assigned before
        /// this property is used.
        /// </summary>
        public override List<IPEndPoint> UDPForwardTargets
        {
            get => udplistener.ForwardTargets;
            set => udplistener.ForwardTargets = value;
        }

        /// <summary>
        /// Maps 0 to "N", -1 to "R" and every other value to its decimal text, so 3 gives "3" and
        /// -2 gives "-2".
        /// </summary>
        public static String GetGear(int gear)
        {
            if (gear == 0) {
                return "N";
            } else if (gear == -1) {
                return "R";
            }
            return gear.ToString();
        }

        /// <summary>
        /// Stops the shared-memory reader, and the UDP listener only if one was ever created; the
        /// listener is stopped, not disposed.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
            udplistener?.Stop();
        }

        /// <summary>
        /// Builds a sample from the embedded JSON resource; LastUDPTelemetry is set to an empty
        /// packet so accessors that test it for null read from that packet instead of taking their
        /// shared-memory fallback.
        /// </summary>
        public override PCarsAPIStruct GetDataSample()
        {
            PCarsAPIStruct retVal = JsonConvert.DeserializeObject<PCarsAPIStruct>(PCarsSharedMemory.Properties.Resources.PCarsSharedMemorySample);
            retVal.LastUDPTelemetry = new ProjectCarsListener.Packets.sTelemetryData();
            return retVal;
        }

        /// <summary>
        /// Reports in race when either the paused or the playing bit pattern is fully present in
        /// mGameState.
        /// </summary>
        public override bool IsGameInRace() => (NewData.Raw.mGameState & (int)eGameState.GAME_INGAME_PAUSED) == (int)eGameState.GAME_INGAME_PAUSED || (NewData.Raw.mGameState & (int)eGameState.GAME_INGAME_PLAYING) == (int)eGameState.GAME_INGAME_PLAYING;

        /// <summary>
        /// Returns 1 only when every bit of CAR_ABS is set in mCarFlags; GD_TCActive applies the
        /// same test to CAR_TC.
        /// </summary>
        protected override int GD_ABSActive() => (NewData.Raw.mCarFlags & (uint)eCarFlags.CAR_ABS) != (uint)eCarFlags.CAR_ABS ? 0 : 1;

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        protected override double GD_AirTemperature() => NewData.Raw.mAmbientTemperature;

        protected override TimeSpan GD_AllTimeBest() => TimeSpanFromSeconds(NewData.Raw.mPersonalFastestLapTime, TimeSpan.Zero);

        protected override TimeSpan GD_BestLapTime() => TimeSpanFromSeconds(NewData.Raw.mSessionFastestLapTime, TimeSpan.Zero);

        /// <summary>
        /// Pedal inputs are scaled by 100, so a brake value of 0.25 becomes 25; throttle and clutch
        /// use the same scaling.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.mBrake * 100;

        [NotAvailable]
        protected override double? GD_BrakeBias() => null;

        /// <summary>
        /// Per-wheel arrays are indexed 0 front left, 1 front right, 2 rear left, 3 rear right,
        /// matching the tyre accessors further down.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.mBrakeTempCelsius[0];

        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.mBrakeTempCelsius[1];

        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.mBrakeTempCelsius[2];

        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.mBrakeTempCelsius[3];

        /// <summary>
        /// Returns null when the player cannot be found or when the three position components sum
        /// to zero, as they do at the origin; otherwise z is negated, so a position of [10, 2, 5]
        /// becomes [10, 2, -5], the same mapping GD_Opponents uses.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var pIdx = GetParticipantIndex();
            if (pIdx >= 0 && NewData.Raw.mParticipantData[pIdx].mWorldPosition.Sum() != 0)
            {
                return new double[] { NewData.Raw.mParticipantData[pIdx].mWorldPosition[0],
                            NewData.Raw.mParticipantData[pIdx].mWorldPosition[1],
                            -NewData.Raw.mParticipantData[pIdx].mWorldPosition[2] };
            }
            return null;
        }

        /// <summary>
        /// Damage fractions are scaled by 100; brake and suspension damage average the four wheels
        /// first, so [0.2, 0, 0, 0.2] averages 0.1 and gives 10.
        /// </summary>
        protected override double GD_CarDamage1() => NewData.Raw.mEngineDamage * 100;

        protected override double GD_CarDamage2() => NewData.Raw.mAeroDamage * 100;

        protected override double GD_CarDamage3() => NewData.Raw.mBrakeDamage.Average() * 100;

        protected override double GD_CarDamage4() => NewData.Raw.mSuspensionDamage.Average() * 100;

        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        protected override string GD_CarModel() => NewData.Raw.mCarName;

        protected override double GD_Clutch() => NewData.Raw.mClutch * 100;

        /// <summary>
        /// mCurrentLap counts the lap in progress, so a player on lap 3 has completed 2; a lap
        /// value of 0 gives -1, and 0 is returned when the player cannot be found.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            var pIdx = GetParticipantIndex();
            if (pIdx >= 0)
            {
                return ((int)NewData.Raw.mParticipantData[pIdx].mCurrentLap) - 1;
            }
            return 0;
        }

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(NewData.Raw.mCurrentTime, TimeSpan.Zero);

        protected override int GD_CurrentSectorIndex()
        {
            var pIdx = GetParticipantIndex();
            if (pIdx >= 0)
            {
                // Negative sector values are clamped to 0, which also keeps the sector-time checks
                // below from passing.
                return Math.Max(0, NewData.Raw.mParticipantData[pIdx].mCurrentSector);
            }
            return 0;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;

        /// <summary>
        /// The kPa reading is multiplied by 0.145038, so 400 gives about 58.0.
        /// </summary>
        protected override double GD_OilPressure() => NewData.Raw.mOilPressureKPa * 0.145038;

        protected override double GD_OilTemperature() => NewData.Raw.mOilTempCelsius;

        protected override double GD_WaterTemperature() => NewData.Raw.mWaterTempCelsius;

        /// <summary>
        /// Torque exists only in UDP telemetry, so 0 is returned until a telemetry packet has been
        /// cached.
        /// </summary>
        protected override double GD_EngineTorque() => this.NewData.Raw.LastUDPTelemetry?.sEngineTorque ?? 0f;

        /// <summary>
        /// Each flag accessor tests mHighestFlagColour for equality with one colour, so at most one
        /// of these returns 1 for a given sample.
        /// </summary>
        protected override int GD_Flag_Black() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.Black ? 0 : 1;

        protected override int GD_Flag_Blue() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.Blue ? 0 : 1;

        protected override int GD_Flag_Checkered() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.Checkered ? 0 : 1;

        protected override int GD_Flag_Green() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.Green ? 0 : 1;

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        protected override int GD_Flag_White() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.White ? 0 : 1;

        protected override int GD_Flag_Yellow() => NewData.Raw.mHighestFlagColour != (int)eFlagColour.Yellow ? 0 : 1;

        /// <summary>
        /// Fuel level is a fraction of capacity, so a level of 0.5 in a 60 capacity tank gives 30.
        /// </summary>
        protected override double GD_Fuel() => (NewData.Raw.mFuelLevel * NewData.Raw.mFuelCapacity);

        protected override double GD_Throttle() => NewData.Raw.mThrottle * 100;

        protected override string GD_Gear() => GetGear(NewData.Raw.mGear);

        protected override int GD_IsInPit() => (NewData.Raw.mPitMode & (int)ePitMode.PIT_MODE_IN_PIT) != (int)ePitMode.PIT_MODE_IN_PIT ? 0 : 1;

        /// <summary>
        /// Returns 1 when any one of the driving-in, driving-out or in-pit bit patterns is fully
        /// present in mPitMode, so the pit lane also covers being stopped in the pit box.
        /// </summary>
        protected override int GD_IsInPitLane()
        {
            int m = (int)NewData.Raw.mPitMode;
            if ((m & (int)ePitMode.PIT_MODE_DRIVING_INTO_PITS) != (int)ePitMode.PIT_MODE_DRIVING_INTO_PITS &&
                (m & (int)ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS) != (int)ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS &&
                (m & (int)ePitMode.PIT_MODE_IN_PIT) != (int)ePitMode.PIT_MODE_IN_PIT)
            {
                return 0;
            }
            return 1;
        }

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromSeconds(NewData.Raw.mLastLapTime, TimeSpan.Zero);

        protected override double GD_MaxFuel() => NewData.Raw.mFuelCapacity;

        protected override double GD_MaxRpm() => NewData.Raw.mMaxRPM;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        /// <summary>
        /// Builds one Opponent for each active entry among the first mNumParticipants, the player
        /// included and marked through IsPlayer; pit flags are always false, CarName is empty and
        /// every sector time is null.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> retVal = new List<Opponent>();
            var playerIdx = GetParticipantIndex();
            for (int i = 0; i < NewData.Raw.mNumParticipants; i++)
            {
                if (NewData.Raw.mParticipantData[i].mIsActive)
                {
                    // Parse additional infos from UDP packet.
                    TimeSpan bestLap = TimeSpan.Zero;
                    // Best laps come only from the UDP participant strings, matched by name;
                    // without a packet, a name or a match, BestLapTime stays zero.
                    if (!string.IsNullOrEmpty(NewData.Raw.mParticipantData[i].mName) && LastUPDParticipants != null)
                    {
                        // Every UDP entry is scanned, so when several share a name the last match
                        // supplies the best lap.
                        for (int j = 0; j < LastUPDParticipants.sName.Length; j++)
                        {
                            if ((string)LastUPDParticipants.sName[j] == NewData.Raw.mParticipantData[i].mName)
                            {
                                bestLap = TimeSpan.FromSeconds(LastUPDParticipants.sFastestLapTime[j]);
                            }
                        }
                    }
                    // TrackPositionPercent is distance into the lap over track length, so 1200
                    // into a 4800 track gives 0.25.
                    retVal.Add(new Opponent
                    {
                        Coordinates = new double[] {NewData.Raw.mParticipantData[i].mWorldPosition[0],
                            NewData.Raw.mParticipantData[i].mWorldPosition[1],
                            -NewData.Raw.mParticipantData[i].mWorldPosition[2] },
                        Name = NewData.Raw.mParticipantData[i].mName,
                        CarName = string.Empty,
                        Position = (int)NewData.Raw.mParticipantData[i].mRacePosition,
                        IsPlayer = (i == playerIdx),
                        BestLapTime = bestLap,
                        IsCarInPit = false,
                        IsCarInPitLane = false,
                        TrackPositionPercent = NewData.Raw.mParticipantData[i].mCurrentLapDistance / NewData.Raw.mTrackLength,
                        CurrentLap = ((int)NewData.Raw.mParticipantData[i].mCurrentLap),
                        BestLapSector1 = null,
                        BestLapSector2 = null,
                        BestLapSector3 = null,
                        LastLapSector1 = null,
                        LastLapSector2 = null,
                        LastLapSector3 = null
                    });
                }
            }
            return retVal;
        }

        /// <summary>
        /// Mirrors the in-pit flag, so the limiter is reported on exactly when the car is in the
        /// pit.
        /// </summary>
        protected override int GD_PitLimiterOn() => GD_IsInPit();

        protected override int GD_Position()
        {
            var pIdx = GetParticipantIndex();
            if (pIdx >= 0)
            {
                return (int)NewData.Raw.mParticipantData[pIdx].mRacePosition;
            }
            return 0;
        }

        protected override double GD_RoadTemperature() => NewData.Raw.mTrackTemperature;

        protected override double GD_Rpms() => NewData.Raw.mRPM;

        /// <summary>
        /// Negative remaining time is clamped to 0 before conversion, so an event with no time
        /// limit reports zero rather than a negative span.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromMilliseconds(Math.Max(NewData.Raw.mEventTimeRemaining, 0));

        /// <summary>
        /// Uses the enum member name with its "SESSION_" prefix removed, so a member named
        /// SESSION_X yields "X".
        /// </summary>
        protected override string GD_SessionTypeName() => ((eSessionState)NewData.Raw.mSessionState).ToString().Replace("SESSION_", "");

        /// <summary>
        /// Reads through data.GameNewData rather than NewData; speed is multiplied by 3.6 from
        /// metres per second, so 50 gives 180.
        /// </summary>
        protected override double GD_SpeedKmh() => data.GameNewData.Raw.mSpeed * 3.6;

        protected override int GD_TCActive() => (NewData.Raw.mCarFlags & (uint)eCarFlags.CAR_TC) != (uint)eCarFlags.CAR_TC ? 0 : 1;

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override int GD_TotalLaps() => (int)NewData.Raw.mLapsInEvent;

        protected override string GD_TrackConfig() => NewData.Raw.mTrackVariation;

        protected override string GD_TrackName() => NewData.Raw.mTrackLocation;

        [NotAvailable]
        protected override double GD_Turbo() => 0;

        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.mTyreTemp[0];

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.mTyreTemp[1];

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.mTyreTemp[2];

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.mTyreTemp[3];

        #region Tyre inner, middle and outer temperatures

        /// <summary>
        /// Rim, layer and carcass temperatures come from UDP telemetry with 273.15 subtracted, so
        /// 353.15 gives 80; without a cached packet all three zones of a wheel fall back to its
        /// single shared-memory temperature.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreRimTemp[0] - 273.15 : GD_TyreTemperatureFrontLeft();

        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[0] - 273.15 : GD_TyreTemperatureFrontLeft();

        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[0] - 273.15 : GD_TyreTemperatureFrontLeft();


        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreRimTemp[1] - 273.15 : GD_TyreTemperatureFrontRight();

        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[1] - 273.15 : GD_TyreTemperatureFrontRight();

        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[1] - 273.15 : GD_TyreTemperatureFrontRight();


        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreRimTemp[2] - 273.15 : GD_TyreTemperatureRearLeft();

        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[2] - 273.15 : GD_TyreTemperatureRearLeft();

        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[2] - 273.15 : GD_TyreTemperatureRearLeft();


        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreRimTemp[3] - 273.15 : GD_TyreTemperatureRearRight();

        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreLayerTemp[3] - 273.15 : GD_TyreTemperatureRearRight();

        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.LastUDPTelemetry != null ? NewData.Raw.LastUDPTelemetry.sTyreCarcassTemp[3] - 273.15 : GD_TyreTemperatureRearRight();

        #endregion

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// Wear is inverted into a remaining percentage, so an mTyreWear of 0.3 gives 70.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() => 100 - (NewData.Raw.mTyreWear[0] * 100);

        protected override double GD_TyreWearFrontRight() => 100 - (NewData.Raw.mTyreWear[1] * 100);

        protected override double GD_TyreWearRearLeft() => 100 - (NewData.Raw.mTyreWear[2] * 100);

        protected override double GD_TyreWearRearRight() => 100 - (NewData.Raw.mTyreWear[3] * 100);

        /// <summary>
        /// Pressure exists only in UDP telemetry and is scaled by 0.000145038 and then 1000, so 200
        /// gives about 29.0; 0 is returned until a telemetry packet is cached.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            if (NewData.Raw.LastUDPTelemetry != null)
            {
                return NewData.Raw.LastUDPTelemetry.sAirPressure[0] * 0.000145038 * 1000;
            }
            return 0;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            if (NewData.Raw.LastUDPTelemetry != null)
            {
                return NewData.Raw.LastUDPTelemetry.sAirPressure[1] * 0.000145038 * 1000;
            }
            return 0;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            if (NewData.Raw.LastUDPTelemetry != null)
            {
                return NewData.Raw.LastUDPTelemetry.sAirPressure[2] * 0.000145038 * 1000;
            }
            return 0;
        }

        protected override double GD_TyrePressureRearRight()
        {
            if (NewData.Raw.LastUDPTelemetry != null)
            {
                return NewData.Raw.LastUDPTelemetry.sAirPressure[3] * 0.000145038 * 1000;
            }
            return 0;
        }

        /// <summary>
        /// The sector 1 time is only returned once the current sector index is past 1 and the
        /// stored time is positive, so it stays null while sector 1 is still being driven.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            if (GD_CurrentSectorIndex() > 1 && NewData.Raw.mCurrentSector1Time > 0)
            {
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector1Time);
            }
            return null;
        }

        /// <summary>
        /// Returns the running total of sectors 1 and 2, so 30.5 and 28.2 give 58.7 seconds, and
        /// only once the sector index is past 2.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time()        
        {
            if (GD_CurrentSectorIndex() > 2 && NewData.Raw.mCurrentSector1Time > 0)
            {
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector2Time + NewData.Raw.mCurrentSector1Time);
            }
            return null;
        }

        /// <summary>
        /// Merges the latest shared-memory snapshot with whatever UDP packets were cached last, so
        /// every accessor reads both sources from one sample; the packets are simply the newest
        /// received and may be null.
        /// </summary>
        protected override PCarsAPIStruct GetNewRawData()
        {
            PCarsAPIStruct data = datareader.GetData();
            data.LastUDPParticipantInfoAdditionnal = LastUDPParticipantInfoAdditionnal;
            data.LastUDPTelemetry = LastUDPTelemetry;
            data.LastUPDParticipants = LastUPDParticipants;
            return data;
        }

        protected override bool IsGamePaused()
        {
            // Pause also covers a negative viewed participant index, which means no car is viewed.
            // Clearing the cached UDP packets here stops stale telemetry being merged into later
            // samples.
            bool isPaused = (NewData.Raw.mGameState & (int)eGameState.GAME_INGAME_PAUSED) == (int)eGameState.GAME_INGAME_PAUSED || NewData.Raw.mViewedParticipantIndex < 0;
            // Clearing here means accessors take their shared-memory fallbacks until fresh packets
            // arrive after the pause.
            if (isPaused)
            {
                LastUPDParticipants = null;
                LastUDPParticipantInfoAdditionnal = null;
                LastUDPTelemetry = null;
            }
            return isPaused;
        }

        /// <summary>
        /// Running state follows the shared-memory reader only; when it is not running the cached
        /// UDP packets are dropped as well.
        /// </summary>
        protected override bool IsGameRunning()
        {
            bool isRunning = CheckGameRunning();
            if (!isRunning)
            {
                LastUPDParticipants = null;
                LastUDPParticipantInfoAdditionnal = null;
                LastUDPTelemetry = null;
            }
            return isRunning;
        }

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Mirrors datareader.IsRunning; UDP traffic has no effect on whether the game counts as
        /// running.
        /// </summary>
        private bool CheckGameRunning()
        {
            if (!datareader.IsRunning)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get the participant index by looking at possible change of ViewedParticipantIndex
        /// </summary>
        /// <returns>The index by looking at possible ViewedParticipantIndex change</returns>
        private int GetParticipantIndex()
        {
            // Trusts mViewedParticipantIndex only while the viewed participant's name matches the
            // previous sample's; on the first sample (no OldData) it is trusted as is. A negative
            // index (no car viewed) is never trusted. The remembered name lets the player be found
            // again if the index moves, and -1 means no participant could be matched.
            if (NewData.Raw.mViewedParticipantIndex >= 0 && (this.data.OldData == null || NewData.Raw.mParticipantData.Length > NewData.Raw.mViewedParticipantIndex &&
                OldData.Raw.mViewedParticipantIndex >= 0 && NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].mName == OldData.Raw.mParticipantData[OldData.Raw.mViewedParticipantIndex].mName))
            {
                oldplayerName = NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].mName;
                return NewData.Raw.mViewedParticipantIndex;
            }
            else if (oldplayerName != null)
            {
                // We try to find the viewed participant by name
                for (int i = 0; i < NewData.Raw.mParticipantData.Length; i++)
                {
                    // The first entry with the remembered name wins, so with duplicate names the
                    // lowest index is returned.
                    if (NewData.Raw.mParticipantData[i].mName == oldplayerName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Each handler replaces the cached packet with the newest one, which GetNewRawData then
        /// attaches to the next sample.
        /// </summary>
        private void Udplistener_ParticipantInfoStrings(ProjectCarsListener.Packets.sParticipantInfoStrings participantInfoStrings)
        {
            LastUPDParticipants = participantInfoStrings;
        }

        private void Udplistener_ParticipantInfoStringsAdditional(ProjectCarsListener.Packets.sParticipantInfoStringsAdditional participantInfoStringsAdditional)
        {
            LastUDPParticipantInfoAdditionnal = participantInfoStringsAdditional;
        }

        private void Udplistener_Telemetry(ProjectCarsListener.Packets.sTelemetryData telemetry)
        {
            LastUDPTelemetry = telemetry;
        }

        /// <summary>
        /// Fixed capability set; gear grinding and wheel speed are the only feedback channels
        /// reported as unsupported.
        /// </summary>
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities() => new Feedback.FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = true,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            YawPitchRoll = true,
            TCActive = true,
            ABSActive = true
        };

        /// <summary>
        /// Effects are only filled while the game runs, speed is above 1 km/h and a previous sample
        /// exists, since suspension velocity needs two samples; otherwise only DefaultMaxSpeed of
        /// 150 is set.
        /// </summary>
        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            var isRunning = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var feedback = new Feedback.FeedbackData
            {
                DefaultMaxSpeed = 150D
            };
            if (isRunning)
            {
                feedback.TCActive = GD_TCActive();
                feedback.ABSActive = GD_ABSActive();
                for (var i = 0; i < 4; i++)
                {
                    // Suspension velocity is the change in mTyreY over the time between the two
                    // packets, so a 0.01 change over 0.02 seconds gives 0.5.
                    feedback.SuspensionVelocity[i] = (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) / ((data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds);
                }

                for (var i = 0; i < 4; i++)
                {
                    // Slip speed is divided by 10, so 5 gives 0.5.
                    feedback.WheelSlip[i] = data.GameNewData.Raw.mTyreSlipSpeed[i] / 10f;
                }

                for (var i = 0; i < 4; i++)
                {
                    // Wheel rotation is negated from the raw tyre RPS value.
                    feedback.WheelRPS[i] = -data.GameNewData.Raw.mTyreRPS[i];
                }

                for (var i = 0; i < 4; i++)
                {
                    // A wheel rumbles when its terrain enum name contains RUMBLE, GRASS or GRAVEL;
                    // every other surface gives 0.
                    var terrain = ((eTerrain)data.GameNewData.Raw.mTerrain[i]).ToString();
                    feedback.WheelRumble[i] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL")
                        ? 1 : 0;
                }
            }


            return feedback;
        }
    }
}
