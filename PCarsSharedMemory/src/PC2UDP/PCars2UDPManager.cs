/*
 * Converts the game's UDP telemetry container into the values the game-manager contract expects.
 * Each GD_ override reads one field of NewData.Raw, from the telemetry, timings, race, game-state
 * or time-stats block, and scales or converts it. Player values are looked up in per-participant
 * arrays through sTimingsData.sLocalParticipantIndex. The opponent list instead finds the player
 * with GetParticipantIndex, which compares the viewed participant's name between the old and new
 * frames. Frames come through GetNewRawData from the reader made by GetNewReader, and Exit
 * disposes that reader; feedback keeps a tyre-height snapshot across calls to work out suspension
 * velocity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using PCarsSharedMemory;
using PCarsSharedMemory.PC2;
using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2UDP;
using PCarsSharedMemory.PC2UDP.Structs;

namespace PCarsSharedMemory.PC2UDP
{
    public class PCars2UDPManager : GameManagerBase<PC2UDPTelemetryContainer,
        PCARS2UdpReader>, IUDPGame, IGameManager, ICarManager, IUDPForward
    {
        /// <summary>
        /// Name of the participant last seen as the viewed one in two frames in a row;
        /// GetParticipantIndex searches for it when the viewed index can no longer be used.
        /// </summary>
        private string oldplayerName;
        public IDisposable GetNewReader(int port) => new PCARS2UdpReader(port);

        /// <summary>
        /// New laps are detected from lap distance rather than from a change in the lap counter.
        /// </summary>
        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.LapDistance;

        /// <summary>
        /// Handbrake byte from 0 to 255 scaled to percent: 255 gives 100 and 128 gives about 50.2.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake() => NewData.Raw.sTelemetryData.sHandBrake / 255.0 * 100;

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

        protected override int GD_MaxGears() => NewData.Raw.sTelemetryData.NumGears;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        protected override bool IsGameInMenus() => false;

        /// <summary>
        /// Fixed cap paired with GD_ERSStored, which passes sBoostAmount through unscaled.
        /// </summary>
        [NotAvailable]
        protected override double GD_ERSMax() => 100;

        [NotAvailable]
        protected override double GD_ERSStored() => NewData.Raw.sTelemetryData.sBoostAmount;

        /// <summary>
        /// A lap is also treated as a previous-lap test when the current lap number is the same in
        /// the old and new frames.
        /// </summary>
        protected override bool IsPreviousLapTest() => base.IsPreviousLapTest() || data.NewData.CurrentLap == data.OldData.CurrentLap;

        public PCars2UDPManager()
        {
        }

        /// <summary>
        /// Turns the game's gear number into display text: 0 is "N", -1 is "R", and any other value
        /// is printed as is, so 3 gives "3".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        /// <summary>
        /// Orientation is in radians, with element 0 pitch, 1 yaw and 2 roll, and roll has its sign
        /// flipped; for example, 0.1 rad of pitch gives about 5.73 degrees.
        /// </summary>
        public override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree((double)NewData.Raw.sTelemetryData.sOrientation[0]);
        }

        public override double GD_OrientationRoll()
        {
            return -GeometryUtilities.RadianToDegree((double)NewData.Raw.sTelemetryData.sOrientation[2]);
        }

        public override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree((double)NewData.Raw.sTelemetryData.sOrientation[1]);
        }

        #region Get data sample

        /// <summary>
        /// Builds a new container, passes it to SharedMemoryHelper.FillSharedMemory through an
        /// object reference, and returns the container.
        /// </summary>
        public override PC2UDPTelemetryContainer GetDataSample()
        {
            var pc2UdpTelemetryContainer = new PC2UDPTelemetryContainer();
            object boxedContainer = pc2UdpTelemetryContainer;
            SharedMemoryHelper.FillSharedMemory(ref boxedContainer);
            var str = JsonConvert.SerializeObject(pc2UdpTelemetryContainer, Formatting.Indented );
            return pc2UdpTelemetryContainer;
        }

        #endregion



        #region Telemetry / Feedback

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = true,
            Speed = true,
            SuspensionVelocity = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            YawPitchRoll = true
        };

        /// <summary>
        /// Tyre heights and receive time of the last packet that had a new packet number; they are
        /// the baseline for the next suspension velocity.
        /// </summary>
        private float[] lastsTyreY;
        private DateTime lastsTyreYchanged;

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is only produced while the game runs, the car is above 1 km/h and a
            // previous frame exists; otherwise a FeedbackData with only DefaultMaxSpeed set is
            // returned.
            bool doFeedback = this.data.GameRunning
                              && this.data.NewData.SpeedKmh > 1
                              && this.data.GameOldData != null;

            var f = new FeedbackData();
            f.DefaultMaxSpeed = 150;

            if (doFeedback)
            {
                // The first call has no baseline yet, so it gives no velocity.
                if (lastsTyreY != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // Velocity is the height change divided by the seconds since the baseline
                        // packet, times 1000; a rise of 0.002 over 0.01 s gives 0.2 × 1000 = 200.
                        // Same height and same timestamp give 0/0 = NaN, which is skipped so that
                        // wheel keeps its default.
                        double suspensionVelocity = (this.data.GameNewData.Raw.sTelemetryData.sTyreY[i] - lastsTyreY[i])/
                                (this.data.GameNewData.Raw.sTelemetryDataReceived - lastsTyreYchanged).TotalSeconds*1000;
                        if (!double.IsNaN(suspensionVelocity))
                            f.SuspensionVelocity[i] = suspensionVelocity;
                    }
                }
                // The baseline only moves when a new packet number arrives, so repeated reads of
                // one packet are measured against the last different packet and not against
                // themselves.
                if (this.data.GameNewData.Raw.sTelemetryData.sBase.mPacketNumber != this.data.GameOldData.Raw.sTelemetryData.sBase.mPacketNumber)
                {
                    this.lastsTyreY = this.data.GameNewData.Raw.sTelemetryData.sTyreY;
                    this.lastsTyreYchanged = this.data.GameNewData.Raw.sTelemetryDataReceived;
                }

                for (int i = 0; i < 4; i++)
                {
                    // Wheel RPS is reported with the sign of the game's value flipped.
                    f.WheelRPS[i] = -this.data.GameNewData.Raw.sTelemetryData.sTyreRPS[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // The terrain code is cast to eTerrain and matched by its name text; a name
                    // containing RUMBLE, GRASS or GRAVEL sets rumble to 1 for that wheel.
                    var terrain = ((eTerrain)this.data.GameNewData.Raw.sTelemetryData.sTerrain[i]).ToString();
                    f.WheelRumble[i] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL") ? 1 : 0;
                }
            }

            return f;
        }

        #endregion
    

        /// <summary>
        /// The game counts as in race when the state has the paused or playing flag set, or when
        /// the raw state is 4 or more.
        /// </summary>
        public override bool IsGameInRace()
        {
            return  ((eGameState)NewData.Raw.sGameStateData.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED) ||
                    ((eGameState)NewData.Raw.sGameStateData.mGameState).HasFlag(eGameState.GAME_INGAME_PLAYING) ||
                    NewData.Raw.sGameStateData.mGameState >= 4;
        }


        #region Telemetry Commands

        protected override int GD_ABSActive()
        {
            // Returns 1 when the CAR_ABS bit of sCarFlags is set, and 0 otherwise.
            if (!((eCarFlags) NewData.Raw.sTelemetryData.sCarFlags).HasFlag(eCarFlags.CAR_ABS))
                return 0;
            return 1;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.sGameStateData.sAmbientTemperature;
        }

        protected override TimeSpan GD_AllTimeBest()
        => TimeSpanFromSeconds(NewData.Raw.sRaceData.sPersonalFastestLapTime, TimeSpan.Zero);

        /// <summary>
        /// The best lap needs the optional time-stats block; until that block arrives, zero is
        /// returned.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0 && NewData.Raw.sTimeStatsData != null)
            {
                return TimeSpanFromSeconds(NewData.Raw.sTimeStatsData.Value.sStats.sParticipants[playerIndex].sFastestLapTime, TimeSpan.Zero);
            }

            return TimeSpan.Zero;
        }

        protected override double GD_Brake() => NewData.Raw.sTelemetryData.sBrake / 255.0 * 100;

        /// <summary>
        /// The brake bias fraction times 100 is subtracted from 100 and rounded to one decimal, so
        /// 0.56 gives 44.0.
        /// </summary>
        protected override double? GD_BrakeBias()
            => Math.Round((100 - NewData.Raw.sTelemetryData.sBrakeBias*100), 1);

        /// <summary>
        /// Brake, tyre and pressure arrays use index 0 for front left, 1 for front right, 2 for
        /// rear left and 3 for rear right.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
            => NewData.Raw.sTelemetryData.sBrakeTempCelsius[0];

        protected override double GD_BrakeTemperatureFrontRight()
            => NewData.Raw.sTelemetryData.sBrakeTempCelsius[1];

        protected override double GD_BrakeTemperatureRearLeft()
            => NewData.Raw.sTelemetryData.sBrakeTempCelsius[2];

        protected override double GD_BrakeTemperatureRearRight()
            => NewData.Raw.sTelemetryData.sBrakeTempCelsius[3];

        protected override double[] GD_CarCoordinates()
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // A zero sum of the three coordinates counts as no position and gives null; the z
                // axis is negated, as it is for opponents.
                if (NewData.Raw.sTimingsData.sParticipants[playerIndex].sWorldPosition.Select(d => (double)d).ToArray().Sum() != 0)
                {
                    return new double[3]
                    {
                        NewData.Raw.sTimingsData.sParticipants[playerIndex].sWorldPosition[0],
                        NewData.Raw.sTimingsData.sParticipants[playerIndex].sWorldPosition[1],
                        -NewData.Raw.sTimingsData.sParticipants[playerIndex].sWorldPosition[2]
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Damage bytes scale to percent, so 255 is 100.
        /// </summary>
        protected override double GD_CarDamage1() => NewData.Raw.sTelemetryData.sEngineDamage / 255.0 * 100; //Engine damage

        protected override double GD_CarDamage2() => NewData.Raw.sTelemetryData.sAeroDamage / 255.0 * 100;

        protected override double GD_CarDamage3()
        {
            return 0;
        }

        /// <summary>
        /// Suspension damage is the mean of the four wheel bytes; bytes 0, 0, 0 and 255 average
        /// 63.75, which gives 25%.
        /// </summary>
        protected override double GD_CarDamage4() //Suspension
            => NewData.Raw.sTelemetryData.sSuspensionDamage.Select(i => (int) i).Average() / 255.0 * 100;

        [NotAvailable]
        protected override double GD_CarDamage5()
            => 0;

        protected override string GD_CarModel()
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // The player's vehicle name has its first two characters dropped; a missing entry
                // or name gives null.
                return NewData.Raw.ParticipantVehiclesInfo[playerIndex]?.Name?.Substring(2);
            }

            return null;
        }

        protected override double GD_Clutch() => NewData.Raw.sTelemetryData.sClutch / 255.0 * 100;

        protected override int GD_CompletedLaps()
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // sCurrentLap is the lap being driven, so on lap 3 the result is 2 completed laps.
                return NewData.Raw.sTimingsData.sParticipants[playerIndex].sCurrentLap - 1;
            }

            return 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                return TimeSpanFromSeconds(NewData.Raw.sTimingsData.sParticipants[playerIndex].sCurrentTime, TimeSpan.Zero);
            }

            return TimeSpan.Zero;
        }

        protected override int GD_CurrentSectorIndex()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // One is added to the raw sector, so 0 is reported as 1.
                return NewData.Raw.sTimingsData.sParticipants[playerIndex].Sector + 1;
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

        protected override double GD_EngineTorque() => NewData.Raw.sTelemetryData.sEngineTorque;

        /// <summary>
        /// Returns 1 when the player's sHighestFlag equals any of the given colours, checked in
        /// order, and 0 otherwise; White and Yellow each pass two colours.
        /// </summary>
        private int CheckDriversFlag(params eFlagColors[] flagColors)
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            foreach (var flagColor in flagColors)
            {
                if (NewData.Raw.sTimingsData.sParticipants[playerIndex].sHighestFlag == (int)flagColor)
                    return 1;
            }
            return 0;
        }

        protected override int GD_Flag_Black() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_BLACK);

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        protected override int GD_Flag_Blue() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_BLUE);

        protected override int GD_Flag_Green() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_GREEN);

        protected override int GD_Flag_Checkered() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_CHEQUERED);

        protected override int GD_Flag_White() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_WHITE_FINAL_LAP, eFlagColors.FLAG_COLOUR_WHITE_SLOW_CAR);

        protected override int GD_Flag_Yellow() => CheckDriversFlag(eFlagColors.FLAG_COLOUR_YELLOW, eFlagColors.FLAG_COLOUR_DOUBLE_YELLOW);

        /// <summary>
        /// Fuel level is multiplied by capacity; 0.25 with a capacity of 100 gives 25.
        /// </summary>
        protected override double GD_Fuel() => NewData.Raw.sTelemetryData.sFuelLevel*NewData.Raw.sTelemetryData.sFuelCapacity;

        protected override string GD_Gear() => GetGear(NewData.Raw.sTelemetryData.SelectedGear);

        protected override int GD_IsInPit()
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // Returns 1 only for InPit or InGarage, so driving into or out of the pits gives 0
                // here; GD_IsInPitLane counts those two and InPit, but not InGarage.
                return NewData.Raw.sTimingsData.sParticipants[playerIndex].PitMode != EPitMode.InPit &&
                       NewData.Raw.sTimingsData.sParticipants[playerIndex].PitMode != EPitMode.InGarage
                    ? 0
                    : 1;
            }
            return 0;
        }

        protected override int GD_IsInPitLane()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                switch (NewData.Raw.sTimingsData.sParticipants[playerIndex].PitMode)
                {
                    case EPitMode.DrivingIntoPits:
                    case EPitMode.DrivingOutPits:
                    case EPitMode.InPit:
                        return 1;
                }
            }
            return 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0 && NewData.Raw.sTimeStatsData != null)
            {
                return TimeSpanFromSeconds(NewData.Raw.sTimeStatsData.Value.sStats.sParticipants[playerIndex].sLastLapTime);
            }
            return TimeSpan.Zero;
        }

        protected override double GD_MaxFuel() => NewData.Raw.sTelemetryData.sFuelCapacity;

        protected override double GD_MaxRpm() => NewData.Raw.sTelemetryData.sMaxRpm;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        /// <summary>
        /// kPa times 0.1450380 gives psi, so 400 kPa is about 58.0.
        /// </summary>
        protected override double GD_OilPressure() => NewData.Raw.sTelemetryData.sOilPressureKPa*0.1450380;

        protected override double GD_OilTemperature() => NewData.Raw.sTelemetryData.sOilTempCelsius;

        /// <summary>
        /// Walks participants up to the smaller of the array length and sNumParticipants and keeps
        /// only active ones. The player is found with GetParticipantIndex; -1 means no entry is
        /// marked as player.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var raw = NewData.Raw;
            var opponentsList = new List<Opponent>();
            int playerIndex = GetParticipantIndex();
            double trackLength = GD_TrackLength();
            for (int index = 0;
                index < raw.sTimingsData.sParticipants.Length && index < raw.sTimingsData.sNumParticipants;
                index++)
            {
                sParticipantInfo participant = raw.sTimingsData.sParticipants[index];

                // Bit 0x80 of sRacePosition marks an active entry: 0x83 is active in position 3,
                // and 0x03 is skipped.
                bool isActive = ((participant.sRacePosition & 0x80) > 0);
                string name = raw.ParticipantsData[index]?.Name;
                if (isActive)
                {
                    var stats = raw.sTimeStatsData?.sStats.sParticipants[index];
                    string carName = raw.ParticipantVehiclesInfo[index]?.Name?.Substring(2);

                    int carNameLength = Marshal.SizeOf(typeof(sParticipantVehicleNamesData));
                    // TrackPositionPercent is a fraction, so a lap distance of 2500 on a track
                    // length of 5000 gives 0.5.
                    var opponentData = new Opponent
                    {
                        Coordinates = new double[3]
                        {
                            participant.sWorldPosition[0],
                            participant.sWorldPosition[1],
                            -participant.sWorldPosition[2]
                        },
                        Name = name,
                        CarName = carName,
                        Position = (participant.sRacePosition & ~0x80),
                        IsPlayer = (index == playerIndex),
                        IsCarInPit = ((int) participant.PitMode > 0),
                        IsCarInPitLane = ((int) participant.PitMode > 0),
                        CurrentLap = participant.sCurrentLap,
                        TrackPositionPercent = participant.sCurrentLapDistance/trackLength,
                    };

                    // Lap and sector times are only filled in once the time-stats block has
                    // arrived.
                    if (stats != null)
                    {
                        opponentData.LastLapTime = TimeSpanFromSeconds(stats.Value.sLastLapTime, TimeSpan.Zero);
                        opponentData.BestLapTime = TimeSpanFromSeconds(stats.Value.sFastestLapTime, TimeSpan.Zero);
                        opponentData.BestLapSector1 = stats.Value.sFastestSector1Time;
                        opponentData.BestLapSector2 = stats.Value.sFastestSector2Time;
                        opponentData.BestLapSector3 = stats.Value.sFastestSector3Time;
                    }

                    opponentsList.Add(opponentData);
                }
            }
            return opponentsList;
        }

        protected override int GD_PitLimiterOn()
        {
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                var pitMode = NewData.Raw.sTimingsData.sParticipants[playerIndex].PitMode;
                // Reports the limiter as on for any non-zero pit mode.
                return ((int) pitMode > 0) ? 1 : 0;
            }

            return 0;
        }

        protected override int GD_Position()
        {
            //GET PARTICIPANT
            ushort playerIndex = NewData.Raw.sTimingsData.sLocalParticipantIndex;
            if (playerIndex >= 0)
            {
                // Clears the 0x80 active bit so that only the position is left.
                return NewData.Raw.sTimingsData.sParticipants[playerIndex].sRacePosition & ~0x80;
            }

            return 0;
        }

        protected override double GD_RoadTemperature() => NewData.Raw.sGameStateData.sTrackTemperature;

        protected override double GD_Rpms() => NewData.Raw.sTelemetryData.sRpm;

        protected override TimeSpan? GD_Sector1Time() => null;

        protected override TimeSpan? GD_Sector2Time() => null;

        /// <summary>
        /// Negative remaining time is clamped to zero.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromSeconds(Math.Max(NewData.Raw.sTimingsData.sEventTimeRemaining, 0));

        protected override string GD_SessionTypeName() => string.Empty;

        /// <summary>
        /// sSpeed times 3.6, so 50 gives 180 km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => data.GameNewData.Raw.sTelemetryData.sSpeed*3.6;

        [NotAvailable]
        protected override int GD_TCActive() 
        {
            if (!((eCarFlags) NewData.Raw.sTelemetryData.sCarFlags).HasFlag(eCarFlags.CAR_TC))
                return 0;
            return 1;
        }

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override double GD_Throttle() => NewData.Raw.sTelemetryData.sThrottle / 255.0 * 100;

        protected override int GD_TotalLaps()
        {
            // With bit 0x8000 set the event is timed and 0 laps is returned; with the bit clear
            // the value is the lap count, so 10 gives 10.
            bool isLapLimited = (NewData.Raw.sRaceData.sLapsTimeInEvent & 0x8000) == 0;
            if (isLapLimited)
                return NewData.Raw.sRaceData.sLapsTimeInEvent;
            return 0;
        }

        protected override string GD_TrackConfig()
        {
            // Track names are byte fields decoded by PC2Helper.getNameFromBytes.
            return PC2Helper.getNameFromBytes(NewData.Raw.sRaceData.sTrackVariation);
        }

        protected override double GD_TrackLength() => NewData.Raw.sRaceData.sTrackLength;

        protected override string GD_TrackName()
        {
            return PC2Helper.getNameFromBytes(NewData.Raw.sRaceData.sTrackLocation);
        }

        /// <summary>
        /// Boost pressure is divided by 100000, so 150000 gives 1.5.
        /// </summary>
        protected override double GD_Turbo() => NewData.Raw.sTelemetryData.sTurboBoostPressure / 100000f;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// Pressure is multiplied by 0.000145038 × 1000 = 0.145038, so 200 gives about 29.0.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.sTelemetryData.sAirPressure[0]*0.000145038*1000;

        protected override double GD_TyrePressureFrontRight() => NewData.Raw.sTelemetryData.sAirPressure[1]*0.000145038*1000;

        protected override double GD_TyrePressureRearLeft() => NewData.Raw.sTelemetryData.sAirPressure[2]*0.000145038*1000;

        protected override double GD_TyrePressureRearRight() => NewData.Raw.sTelemetryData.sAirPressure[3]*0.000145038*1000;

        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.sTelemetryData.sTyreTemp[0];

        /// <summary>
        /// For left-side wheels Inner reads sTyreTempRight and Outer reads sTyreTempLeft;
        /// right-side wheels use the opposite arrays.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.sTelemetryData.sTyreTempRight[0];

        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.sTelemetryData.sTyreTempCenter[0];

        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.sTelemetryData.sTyreTempLeft[0];

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.sTelemetryData.sTyreTemp[1];

        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.sTelemetryData.sTyreTempLeft[1];

        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.sTelemetryData.sTyreTempCenter[1];

        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.sTelemetryData.sTyreTempRight[1];

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.sTelemetryData.sTyreTemp[2];

        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.sTelemetryData.sTyreTempRight[2];

        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.sTelemetryData.sTyreTempCenter[2];

        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.sTelemetryData.sTyreTempLeft[2];

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.sTelemetryData.sTyreTemp[3];

        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.sTelemetryData.sTyreTempLeft[3];

        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.sTelemetryData.sTyreTempCenter[3];

        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.sTelemetryData.sTyreTempRight[3];

        /// <summary>
        /// Wear is the tyre used as a byte (0 to 255), reported as the percentage remaining; e.g. 51
        /// gives 80.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() => 100 - NewData.Raw.sTelemetryData.sTyreWear[0] / 255.0 * 100;

        /// <summary>
        /// Same scaling as front left: 0 wear reads 100 and 255 reads 0.
        /// </summary>
        protected override double GD_TyreWearFrontRight() => 100 - NewData.Raw.sTelemetryData.sTyreWear[1] / 255.0 * 100;

        protected override double GD_TyreWearRearLeft() => 100 - NewData.Raw.sTelemetryData.sTyreWear[2] / 255.0 * 100;

        protected override double GD_TyreWearRearRight() => 100 - NewData.Raw.sTelemetryData.sTyreWear[3] / 255.0 * 100;

        protected override double GD_WaterTemperature() => NewData.Raw.sTelemetryData.sWaterTempCelsius;

        #endregion

        #region Helpers

        /// <summary>
        /// Each frame starts from Clone() of the reader's LatestData.
        /// </summary>
        protected override PC2UDPTelemetryContainer GetNewRawData() => datareader.LatestData.Clone();

        /// <summary>
        /// The game counts as paused when the viewed participant index is negative or the state
        /// equals Paused.
        /// </summary>
        protected override bool IsGamePaused()
        => (NewData.Raw.sTelemetryData.sViewedParticipantIndex < 0 || NewData.Raw.sGameStateData.mGameState == (int)EGameState.Paused);

        protected override bool IsGameRunning() => CheckGameRunning();

        protected override void PreParseData()
        {
        }

        private bool CheckGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Uses the viewed index only when it is within sIndex, not negative in either frame, and
        /// names the same participant in both; that name is then remembered. Otherwise it scans
        /// sName for the remembered name and returns that slot. It returns -1 when no match is
        /// found, no name is stored yet, or there is no old frame.
        /// </summary>
        private int GetParticipantIndex()
        {
            if (this.data.OldData != null)
            {
                if (NewData.Raw.sParticipantsData.sIndex.Length >
                    NewData.Raw.sTelemetryData.sViewedParticipantIndex &&
                    NewData.Raw.sTelemetryData.sViewedParticipantIndex >= 0 &&
                    OldData.Raw.sTelemetryData.sViewedParticipantIndex >= 0 &&
                    NewData.Raw.sParticipantsData.sName[NewData.Raw.sTelemetryData.sViewedParticipantIndex]
                        .GetName() ==
                    OldData.Raw.sParticipantsData.sName[OldData.Raw.sTelemetryData.sViewedParticipantIndex]
                        .GetName())
                {
                    oldplayerName =
                        NewData.Raw.sParticipantsData.sName[NewData.Raw.sTelemetryData.sViewedParticipantIndex]
                            .GetName();
                    return NewData.Raw.sTelemetryData.sViewedParticipantIndex;
                }
                if (oldplayerName != null)
                {
                    for (int i = 0; i < NewData.Raw.sParticipantsData.sName.Length; i++)
                    {
                        if (NewData.Raw.sParticipantsData.sName[i].GetName() == oldplayerName)
                            return i;
                    }
                }
            }
            return -1;
        }
        #endregion

    }
}
