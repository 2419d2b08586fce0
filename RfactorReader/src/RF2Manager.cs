/*
 * Turns raw snapshots from the game's shared memory into the telemetry values, opponent list and
 * feedback data that the base manager asks for. IsGameRunning reads a snapshot into lastData. It
 * waits two seconds before reading again after a failed read, or after a sample in which no player
 * car was found. GetNewRawData repackages that snapshot: it picks the player's scoring entry,
 * finds its telemetry by matching mID and adds an interpolated lap time. The GD_ getters read
 * NewData, a few of them also compare it with OldData, and they convert units on the way.
 * MaxGripFract and MaxSuspDeflection are running maxima that decide which feedback channels are
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using CrewChiefV4.rFactor2_V2.rFactor2Data;

using GameReaderCommon;
using CrewChiefV4.rFactor2_V2;
using RfactorReader.RF2;
using WoteverCommon.Extensions;
using GameReaderCommon.Feedback;

namespace RfactorReader
{
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\RFactor2\install.pak", typeof(RF2InstallManager))]
    public class RF2Manager : GameManagerBase<RF2.WrapV2, RF2SharedMemoryReader>
    {

        /// <summary>
        /// The game code argument is ignored; all setup is done by the parameterless constructor.
        /// </summary>
        public RF2Manager(string gamecode) : this()
        {
        }
        /// <summary>
        /// Creates the shared-memory reader and subscribes to the lap, restart and game-state
        /// events. Each of these handlers clears MaxGripFract, so the wheel-slip capability is
        /// learned again from zero.
        /// </summary>
        public RF2Manager() : base()
        {
            datareader = new RF2SharedMemoryReader();
            NewLap += RF2Manager_NewLap;
            SessionRestart += RF2Manager_SessionRestart;
            GameStateChanged += RF2Manager_GameStateChanged;
        }
        /// <summary>
        /// Last snapshot read by IsGameRunning. GetNewRawData builds each WrapV2 from it, so a
        /// snapshot must already be stored when that method runs.
        /// </summary>
        RF2SharedMemoryReader.RF2StructWrapper lastData;
        /// <summary>
        /// Wall-clock time at which Interpolate last saw its input change.
        /// </summary>
        DateTime lastDateReceived;
        /// <summary>
        /// Last raw lap time passed to Interpolate; null until the first call.
        /// </summary>
        TimeSpan? lastTime;
        /// <summary>
        /// Time of the last failed read, or of the last sample with no player car. IsGameRunning
        /// returns false for two seconds after it.
        /// </summary>
        DateTime lasttry;
        /// <summary>
        /// Time at which the game phase last switched to 5. GD_Flag_Green reports green for five
        /// seconds after it.
        /// </summary>
        DateTime lastGreen;
        /// <summary>
        /// Highest wheel grip fraction seen while moving. It stays 0 until a positive value
        /// arrives, and WheelsSlip is reported only once it is above 0.
        /// </summary>
        double MaxGripFract = 0;

        private void RF2Manager_GameStateChanged(bool running, IGameManager manager)
        {
            MaxGripFract = 0;
        }

        private void RF2Manager_SessionRestart(IGameManager manager)
        {
            MaxGripFract = 0;
        }

        /// <summary>
        /// Wall-clock time at which the session clock mCurrentET last moved; IsGamePaused measures
        /// from it.
        /// </summary>
        DateTime lastEtChange;
        private void RF2Manager_NewLap(int completedLapNumber, bool testLap, IGameManager manager)
        {
            MaxGripFract = 0;
        }


        /// <summary>
        /// Members marked NotAvailable return a fixed zero or null instead of reading the snapshot.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        protected override int GD_MaxGears()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mMaxGears;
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

        /// <summary>
        /// Menus are reported only when mInRealtime is exactly 0; any other value counts as
        /// driving.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return NewData.Raw.Data.mInRealtime == 0;
        }

        /// <summary>
        /// The scoring info's mLapDist serves as the track length. GD_Opponents divides each car's
        /// lap distance by the same value.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.Data.mLapDist;
        }

        /// <summary>
        /// Trims both vehicle arrays to the vehicle counts the game reports, so unused trailing
        /// slots are not serialized. Null arrays are left alone. Example: with mNumVehicles 12,
        /// only the first 12 entries are kept.
        /// </summary>
        protected override RF2.WrapV2 Serialize(ref RF2.WrapV2 value)
        {
            if (value.Scoring.mVehicles != null)
                value.Scoring.mVehicles = value.Scoring.mVehicles.Take(value.Scoring.mScoringInfo.mNumVehicles).ToArray();
            if (value.telemetry.mVehicles != null)
                value.telemetry.mVehicles = value.telemetry.mVehicles.Take(value.telemetry.mNumVehicles).ToArray();
            return value;
        }

        #region Getters
        /// <summary>
        /// Maps 0 to N and -1 to R. Any other value, including other negatives, is returned as its
        /// number.
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            else if (gear == -1)
                return "R";
            return gear.ToString();
        }

        /// <summary>
        /// Decodes a zero-terminated byte buffer with the system default code page. Decoding stops
        /// at the first zero byte, or covers the whole array when there is none. A null array gives
        /// an empty string.
        /// </summary>
        public static String getNameFromBytes(byte[] bytes)
        {
            if (bytes == null)
                return "";
            int nullIdx = Array.IndexOf<byte>(bytes, 0);
            if (nullIdx < 0)
            {
                return Encoding.Default.GetString(bytes);
            }
            return Encoding.Default.GetString(bytes, 0, nullIdx);
        }
        #endregion

        public override void Exit()
        {
        }

        /// <summary>
        /// Returns a WrapV2 with every nested array allocated at a fixed size: three sector flags,
        /// three orientation rows, four wheels with three temperature values each, and eight dent
        /// entries. This lets getters that index these arrays run on it without real data. The same
        /// wheelinfo value is placed in all four wheel slots.
        /// </summary>
        public override RF2.WrapV2 GetDataSample()
        {
            var wheelinfo = new CrewChiefV4.rFactor2_V2.rFactor2Data.rF2Wheel() { mTemperature = new double[3], mTireInnerLayerTemperature = new double[3] };
            return new RF2.WrapV2()
            {
                extended = new rF2Extended(),
                Data = new rF2ScoringInfo() { mSectorFlag = new sbyte[3] },
                telemetry = new rF2Telemetry(),
                CurrentPlayer = new rF2VehicleScoring(),
                CurrentPlayerTelemetry = new rF2VehicleTelemetry()
                {
                    mOri = new rF2Vec3[3],
                    mPos = new rF2Vec3(),
                    mLocalVel = new rF2Vec3(),
                    mLocalAccel = new rF2Vec3(),
                    mLocalRot = new rF2Vec3(),
                    mLocalRotAccel = new rF2Vec3(),
                    mLastImpactPos = new rF2Vec3(),
                    mPhysicsToGraphicsOffset = new float[3],
                    mWheels = new rF2Wheel[] { wheelinfo, wheelinfo, wheelinfo, wheelinfo },
                    mDentSeverity = new byte[8]
                },
                forceFeedback = new rF2ForceFeedback(),
            };
        }

        /// <summary>
        /// Smooths a lap time that may repeat across reads. When the input changes, it is stored
        /// together with the current wall-clock time. While the input stays the same, the time
        /// elapsed since then is added, capped at 500 ms. Example: 30.000 s arrives; a read 200 ms
        /// later with the same input returns 30.200 s, and one 800 ms later returns 30.500 s. The
        /// state is kept between calls, so only one lap-time stream should pass through it.
        /// </summary>
        public TimeSpan Interpolate(TimeSpan currentValue)
        {
            if (lastTime == null || lastTime.Value != currentValue)
            {
                lastTime = currentValue;
                lastDateReceived = DateTime.Now;
            }
            return lastTime.Value + TimeSpan.FromMilliseconds(Math.Min((DateTime.Now - lastDateReceived).TotalMilliseconds, 500));
        }

        /// <summary>
        /// True only when the player's scoring entry has mIsPlayer above 0. Otherwise lasttry is
        /// stamped, which also makes IsGameRunning skip reads for the next two seconds.
        /// </summary>
        public override bool IsGameInRace()
        {
            var player = NewData.Raw.CurrentPlayer.mIsPlayer > 0;
            if (!player)
                lasttry = DateTime.Now;
            return player;
        }

        protected override double GD_AirTemperature()
        {

            return NewData.Raw.Data.mAmbientTemp;
        }

        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.CurrentPlayer.mBestLapTime);
        }
        /// <summary>
        /// Unfiltered pedal input is scaled by 100; throttle and clutch use the same scaling.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mUnfilteredBrake * 100.0;
        }

        /// <summary>
        /// Reported as front bias. Example: mRearBrakeBias 0.42 gives 100 - 42 = 58.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return 100 - NewData.Raw.CurrentPlayerTelemetry.mRearBrakeBias * 100;
        }

        /// <summary>
        /// Subtracts 273 to convert the brake temperature from Kelvin to Celsius. The other three
        /// corners differ only in wheel index: 0 front left, 1 front right, 2 rear left, 3 rear
        /// right.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mBrakeTemp - 273.0;
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mBrakeTemp - 273.0;
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mBrakeTemp - 273.0;
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mBrakeTemp - 273.0;
        }

        /// <summary>
        /// The z axis is negated. GD_Opponents flips opponent z the same way, so both sets of
        /// coordinates share one frame.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var pos = NewData.Raw.CurrentPlayerTelemetry.mPos;
            return new[] { pos.x, pos.y, -pos.z };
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

        /// <summary>
        /// Keeps the part of the vehicle name before the first colon, removes every # together with
        /// the digits after it, then trims. Example: "GT Car #7:Team" becomes "GT Car".
        /// </summary>
        protected override string GD_CarModel()
        {
            string vehicleName = getNameFromBytes(NewData.Raw.CurrentPlayer.mVehicleName);
            return Regex.Replace(vehicleName.Split(new char[] { ':' }).First(), "#[0-9]*", "").Trim();
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mUnfilteredClutch * 100.0;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.CurrentPlayer.mTotalLaps;
        }

        /// <summary>
        /// Returns the interpolated value computed in GetNewRawData, not a raw field.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return NewData.Raw.TimeInterpolation;
        }

        /// <summary>
        /// Values 1 and 2 pass through unchanged, so the result runs from 1 to 3.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            if (NewData.Raw.CurrentPlayer.mSector != 0)//sector=0 actually mean sector3
                return NewData.Raw.CurrentPlayer.mSector;
            return 3;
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
        /// <summary>
        /// DRS counts as available only when mRearFlapLegalStatus equals 2; every other value gives
        /// 0.
        /// </summary>
        protected override int GD_DRSAvailable()
        {
            if (NewData.Raw.CurrentPlayerTelemetry.mRearFlapLegalStatus != 2)
                return 0;
            return 1;
        }

        protected override int GD_DRSEnabled()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mRearFlapActivated;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }
        protected override double GD_OilTemperature()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineOilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineWaterTemp;
        }

        protected override double GD_EngineTorque()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineTorque;
        }

        /// <summary>
        /// This flag comes from the finish status, not from a flag field; statuses 2 and 3 both
        /// give 1.
        /// </summary>
        protected override int GD_Flag_Black()
        {
            if (NewData.Raw.CurrentPlayer.mFinishStatus != 3 && NewData.Raw.CurrentPlayer.mFinishStatus != 2)
                return 0;
            return 1;
        }

        /// <summary>
        /// Only an mFlag value of 6 counts as blue.
        /// </summary>
        protected override int GD_Flag_Blue()
        {
            if (NewData.Raw.CurrentPlayer.mFlag != 6)
                return 0;
            return 1;
        }

        /// <summary>
        /// Green is a five-second pulse. lastGreen is stamped when mGamePhase moves to 5 from any
        /// other value between OldData and NewData, and 1 is returned until five seconds have
        /// passed. Staying in phase 5 does not stamp it again, so a long green phase reports 0 once
        /// the pulse is over.
        /// </summary>
        protected override int GD_Flag_Green()
        {
            if (NewData != null && OldData != null && NewData.Raw.Data.mGamePhase == 5 && OldData.Raw.Data.mGamePhase != 5)
                lastGreen = DateTime.Now;
            if ((DateTime.Now - lastGreen).TotalSeconds < 5)
                return 1; ;
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0; ;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }
        /// <summary>
        /// Yellow when any entry of mSectorFlag equals 1; an empty array gives 0.
        /// </summary>
        protected override int GD_Flag_Yellow()
        {
            if (!NewData.Raw.Data.mSectorFlag.Any(i => i == 1))
                return 0;
            return 1;
        }
        protected override double GD_Fuel()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mFuel;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mUnfilteredThrottle * 100.0;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.CurrentPlayerTelemetry.mGear);
        }

        /// <summary>
        /// Any mInPits value above 0 counts as in the pits; GD_IsInPitLane applies the same test.
        /// </summary>
        protected override int GD_IsInPit()
        {
            if (NewData.Raw.CurrentPlayer.mInPits <= 0)
                return 0;
            return 1;
        }

        protected override int GD_IsInPitLane()
        {
            if (NewData.Raw.CurrentPlayer.mInPits <= 0)
                return 0;
            return 1; ;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.CurrentPlayer.mLastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mFuelCapacity;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineMaxRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        /// <summary>
        /// Maps 0 to 3, 1 to 2 and 2 to 1; every other input falls back to 1.
        /// </summary>
        public int ToSector(int sector)
        {
            switch (sector)
            {
                case 0: return 3;
                case 1:
                    return 2;
                case 2:
                    return 1;
            }
            return 1;
        }

        /// <summary>
        /// Spectating when no scoring vehicle has mIsPlayer above 0, which includes an empty
        /// vehicle list.
        /// </summary>
        public override bool IsSpectating()
        {
            return !NewData.Raw.Scoring.mVehicles.Any(i => i.mIsPlayer > 0);
        }

        /// <summary>
        /// Builds one Opponent per scored vehicle, limited to mNumVehicles and sorted by mPlace.
        /// The car name and the car number are both parsed from mVehicleName.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var ops = NewData.Raw.Scoring.mVehicles.
                Take(NewData.Raw.Scoring.mScoringInfo.mNumVehicles).OrderBy(i => i.mPlace).Select(i =>
                {
                    string name = getNameFromBytes(i.mVehicleName);
                    // The telemetry entry is found by matching mID, not by its array position.
                    var coordinates = NewData.Raw.telemetry.mVehicles.FirstOrDefault(j => i.mID == j.mID).mPos;
                    // Sector fields treat the game's sector times as cumulative, with negative
                    // values clamped to 0 before subtracting. Sector 2 is the sector-2 time minus
                    // the sector-1 time, and sector 3 is the lap time minus the sector-2 time.
                    // Example: best sector 1 of 30.1, best sector 2 of 62.4 and best lap of 90.0
                    // give 30.1, 32.3 and 27.6. GaptoLeader is null for a lapped car whose time
                    // gap is 0. CurrentLap is completed laps plus one, and Speed is the local
                    // velocity magnitude in m/s.
                    return new Opponent()
                    {
                        Coordinates = new double[] { coordinates.x, coordinates.y, -coordinates.z },
                        Name = getNameFromBytes(i.mDriverName),
                        CarName = Regex.Replace(name.Split(new char[] { ':' }).First(), "#[0-9]*", "").Trim(),
                        CarClass = getNameFromBytes(i.mVehicleClass),
                        Position = i.mPlace,
                        IsPlayer = i.mIsPlayer > 0,
                        BestLapTime = TimeSpanFromSeconds((float)i.mBestLapTime),
                        IsCarInPit = i.mInPits > 0,
                        IsCarInPitLane = i.mInPits > 0,
                        CarNumber = GetCarNumber(name),
                        CurrentLap = i.mTotalLaps + 1,
                        LastLapTime = TimeSpanFromSeconds(Math.Max(0, (float)i.mLastLapTime)),
                        TrackPositionPercent = i.mLapDist / NewData.Raw.Data.mLapDist,
                        GaptoLeader = i.mLapsBehindLeader > 0 && i.mTimeBehindLeader == 0 ? null : (double?)i.mTimeBehindLeader,
                        LapsToLeader = i.mLapsBehindLeader,
                        BestLapSector1 = Math.Round(i.mBestSector1, 3),
                        BestLapSector2 = Math.Round(i.mBestSector2 - Math.Max(0, i.mBestSector1), 3),
                        BestLapSector3 = Math.Round(Math.Max(0, i.mBestLapTime) - Math.Max(0, i.mBestSector2), 3),
                        LastLapSector1 = Math.Round(i.mLastSector1, 3),
                        LastLapSector2 = Math.Round(i.mLastSector2 - Math.Max(0, i.mLastSector1), 3),
                        LastLapSector3 = Math.Round(Math.Max(0, i.mLastLapTime) - Math.Max(0, i.mLastSector2), 3),
                        Speed = Math.Sqrt((i.mLocalVel.x * i.mLocalVel.x) + (i.mLocalVel.y * i.mLocalVel.y) + (i.mLocalVel.z * i.mLocalVel.z)),// in Meter per second
                };
                }
                ).ToList();
            return ops;
        }
        /// <summary>
        /// Car number per full vehicle name, filled by GetCarNumber and never cleared, so each name
        /// is parsed only once.
        /// </summary>
        Dictionary<string, string> CarNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Returns the digits after the first # in the name; for example, "GT Car #23" gives "23".
        /// A name with no # gives an empty string, and that result is cached too.
        /// </summary>
        private string GetCarNumber(string carName)
        {
            string carNumber = "";
            if (!CarNumbers.TryGetValue(carName, out carNumber))
            {
                var match = Regex.Match(carName, @"#([0-9]*)");
                if (match.Success)
                    carNumber = match.Groups[1].Value;
                CarNumbers[carName] = carNumber;
            }
            return carNumber;
        }

        /// <summary>
        /// Any mSpeedLimiter value above 0 counts as on.
        /// </summary>
        protected override int GD_PitLimiterOn()
        {
            if (NewData.Raw.CurrentPlayerTelemetry.mSpeedLimiter <= 0)
                return 0;
            return 1;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.CurrentPlayer.mPlace;
        }
        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.Data.mTrackTemp;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineRPM;
        }

        /// <summary>
        /// Uses mEndET as the session end when it is positive. Otherwise a lap-limited session
        /// (GD_TotalLaps above 0) gets an end of 0 and so zero time left, and any other session
        /// falls back to 3630 seconds. The current time is the player's mElapsedTime, or mCurrentET
        /// when that is exactly 0. Example: mEndET 1800 and an elapsed time of 600 give 20 minutes
        /// left. Elapsed time beyond the end gives a negative span.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            int maxlaps = GD_TotalLaps();
            float defaultmaxTime = 3630;
            float endtime = NewData.Raw.Scoring.mScoringInfo.mEndET > 0 ? (float)NewData.Raw.Scoring.mScoringInfo.mEndET : maxlaps > 0 ? 0 : defaultmaxTime;
            float current = (float)NewData.Raw.CurrentPlayerTelemetry.mElapsedTime;
            if (current == 0)
                current = (float)NewData.Raw.Scoring.mScoringInfo.mCurrentET;
            return TimeSpan.FromSeconds(endtime > 0 ? endtime - current : 0);
        }
        /// <summary>
        /// Groups the numeric session codes: 0 test day, 1-4 practice, 5-8 qualify, 9 warmup, 10-13
        /// race. Any other code gives an empty string.
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            switch (NewData.Raw.Scoring.mScoringInfo.mSession)
            {
                case 0: return "Test day";
                case 1:
                case 2:
                case 3:
                case 4: return "Practice";
                case 5:
                case 6:
                case 7:
                case 8: return "Qualify";
                case 9: return "Warmup";
                case 10:
                case 11:
                case 12:
                case 13: return "Race";
            }
            return "";
        }

        /// <summary>
        /// Magnitude of the player's local velocity vector.
        /// </summary>
        private double getVehicleSpeed()
        {
            return Math.Sqrt((NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x) + (NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y) + (NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z));//in Meter/Second
        }
        /// <summary>
        /// Converts m/s to km/h; for example, 50 m/s gives 180.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return getVehicleSpeed() * 3.6;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }
        protected override int GD_TCLevel()
        {
            return NewData.Raw.extended.mPhysics.mTractionControl;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }
        protected override int GD_ABSLevel()
        {
            return NewData.Raw.extended.mPhysics.mAntiLockBrakes;
        }

        /// <summary>
        /// Only 1 to 999 count as a lap limit. Zero, negatives and values of 1000 or more return 0,
        /// which GD_SessionTimeLeft treats as no lap limit.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            if (NewData.Raw.Scoring.mScoringInfo.mMaxLaps <= 0 || NewData.Raw.Scoring.mScoringInfo.mMaxLaps >= 1000)
                return 0;
            return NewData.Raw.Scoring.mScoringInfo.mMaxLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(NewData.Raw.Data.mTrackName);
        }

        protected override double GD_Turbo()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mTurboBoostPressure;
        }

        /// <summary>
        /// Averages the wheel's three temperature readings and converts Kelvin to Celsius. Example:
        /// 350, 360 and 370 K give 86.85 °C.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature.Average() - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature.Average() - 273.15f;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature.Average() - 273.15f;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature.Average() - 273.15f;
        }

        /// <summary>
        /// Single-point tyre temperatures, each converted from Kelvin to Celsius. On the left
        /// wheels, index 2 is read as inner and 0 as outer. On the right wheels, index 0 is read as
        /// inner and 2 as outer. Index 1 is middle on all four wheels.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[2] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[1] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[0] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[0] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[1] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[2] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[2] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[1] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[0] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[0] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[1] - 273.15f;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[2] - 273.15f;
        }

        /// <summary>
        /// 0.000145038 is psi per pascal, so the extra factor of 1000 turns a kPa reading into psi.
        /// Example: 200 kPa gives about 29.0 psi.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mPressure * 0.000145038 * 1000;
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

        /// <summary>
        /// Scaled by 100; the other corners differ only in wheel index.
        /// </summary>
        protected override double GD_TyreWearFrontLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mWear * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mWear * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mWear * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mWear * 100;
        }

        /// <summary>
        /// A sector time is returned only when it is positive; a value of 0 or below gives null.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            if (NewData.Raw.CurrentPlayer.mCurSector1 > 0)
                return TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector1);
            return null;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (NewData.Raw.CurrentPlayer.mCurSector2 > 0)
                return TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector2);
            return null;
        }

        /// <summary>
        /// Builds the per-sample WrapV2 from lastData, so IsGameRunning must have stored a snapshot
        /// first. The player's scoring entry is the first one with mIsPlayer above 0, and its
        /// telemetry is the entry with the same mID. TimeInterpolation is the session time minus
        /// the player's lap start time, passed through Interpolate.
        /// </summary>
        protected override RF2.WrapV2 GetNewRawData()
        {
            var res = new RF2.WrapV2()
            {
                Data = lastData.scoring.mScoringInfo,
                CurrentPlayer = lastData.scoring.mVehicles.FirstOrDefault(i => i.mIsPlayer > 0),
                Scoring = lastData.scoring,
                extended = lastData.extended,
                telemetry = lastData.telemetry,
                rules = lastData.rules,
                forceFeedback = lastData.forceFeedback,
                graphics = lastData.graphics,
            };
            res.CurrentPlayerTelemetry = lastData.telemetry.mVehicles.FirstOrDefault(i => i.mID == res.CurrentPlayer.mID);
            res.TimeInterpolation = Interpolate(TimeSpanFromSeconds((float)(res.Data.mCurrentET - res.CurrentPlayer.mLapStartET)));
            // Shrinks the vehicle and participant arrays to the counts the game reports, so later
            // LINQ over them sees only live entries.
            Array.Resize(ref res.telemetry.mVehicles, res.telemetry.mNumVehicles);
            Array.Resize(ref res.Scoring.mVehicles, res.Scoring.mScoringInfo.mNumVehicles);
            Array.Resize(ref res.rules.mParticipants, res.rules.mTrackRules.mNumParticipants);
            return res;
        }

        /// <summary>
        /// Treats the game as paused once the session clock mCurrentET has not changed for more
        /// than one second. With no previous sample, the timer is reset and false is returned.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (OldData == null)
            {
                lastEtChange = DateTime.Now;
                return false;
            }
            if (NewData.Raw.Data.mCurrentET != OldData.Raw.Data.mCurrentET)
                lastEtChange = DateTime.Now;
            return (DateTime.Now - lastEtChange).TotalSeconds > 1;
        }

        /// <summary>
        /// Skips reading for two seconds after lasttry. A GameDataCorruptionException leaves
        /// lastData holding the previous snapshot, so the result is true if one was stored earlier.
        /// Any other exception clears lastData and restarts the two-second wait.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (lasttry.AddMilliseconds(2000) > DateTime.Now)
                return false;
            try
            {
                lastData = datareader.ReadGameData(false) as RF2SharedMemoryReader.RF2StructWrapper;
            }
            catch (GameDataCorruptionException)
            {

            }
            catch
            {
                lastData = null;
                lasttry = DateTime.Now;
            }
            return lastData != null;
        }

        /// <summary>
        /// If the previous sample's lap time is ahead of the new interpolated value by less than a
        /// second, it is pulled back to about the new value. This stops the lap time from running
        /// backwards between close samples, while gaps of a second or more are left alone. Example:
        /// an old value of 30.45 s and a new one of 30.30 s move the old value to 30.30 s.
        /// </summary>
        protected override void PreParseData()
        {
            if (OldData != null)
                //Fix API Time error
            {
                var interpolatedInterval = NewData.Raw.TimeInterpolation;
                if (data.OldData.CurrentLapTime > interpolatedInterval)
                {
                    if (Math.Abs((interpolatedInterval - data.OldData.CurrentLapTime).TotalSeconds) < 1)
                    {
                        SimHub.Logging.Current.Debug("API Time error fixed");
                        data.OldData.CurrentLapTime = interpolatedInterval - TimeSpan.FromMilliseconds(1.0 / 1000.0);
                    }
                }
            }
        }

        /// <summary>
        /// Running maximum of suspension deflection while moving. It is reset to 0 when the car is
        /// below 1 km/h or no previous sample exists, and SuspensionVelocity is reported only while
        /// it is nonzero.
        /// </summary>
        public double MaxSuspDeflection { get; private set; } = 0;

        /// <summary>
        /// Updates both maxima before reporting. They only grow while the game runs above 1 km/h
        /// with a previous sample and fall to 0 otherwise, so the wheel-slip and suspension
        /// channels switch off at standstill.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && OldData != null)
            {
                // Takes the highest grip fraction across the four wheels.
                MaxGripFract = Math.Max(MaxGripFract, NewData.Raw.CurrentPlayerTelemetry.mWheels.Max(i => i.mGripFract));
            }
            else
                MaxGripFract = 0;
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && OldData != null)
            {
                // Takes the largest signed deflection across the wheels, then its absolute value.
                MaxSuspDeflection = Math.Max(MaxSuspDeflection, Math.Abs(NewData.Raw.CurrentPlayerTelemetry.mWheels.Max(i => i.mSuspensionDeflection)));
            }
            else
                MaxSuspDeflection = 0;

            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                WheelsRumble = true,
                YawPitchRoll = true,
                WheelsSlip = MaxGripFract > 0,
                WheelsSpeed = true,
                SuspensionVelocity = MaxSuspDeflection != 0,
                WheelsRPS = true
            };
        }

        /// <summary>
        /// Fills per-wheel feedback only while the game runs above 1 km/h with a previous sample.
        /// Otherwise the arrays keep the values FeedbackData starts with.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var res = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Slip is one minus the grip fraction; for example, grip 0.9 gives slip 0.1.
                    res.WheelSlip[i] = 1 - NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mGripFract;
                    // Longitudinal ground speed is negated and converted from m/s to km/h.
                    res.WheelSpeed[i] = -NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mLongitudinalGroundVel * 3.6;
                    // Rotation in radians per second becomes revolutions per second (57.29 degrees
                    // per radian, divided by 360). The sign is flipped, as for wheel speed.
                    res.WheelRPS[i] = -NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mRotation * 57.29 / 360;
                    // Rumble is set for surface types 2 to 5 as tested by Between.
                    // WheelInGrassOrGravel below tests only the values 2 and 4 passed to In.
                    res.WheelRumble[i] = ((double)NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSurfaceType).Between(2, 5) ? 1.0 : 0;
                    // Change in deflection between OldData and NewData, divided by the time
                    // between their packets. Example: 0.002 m over 0.01 s gives 0.2 m/s.
                    res.SuspensionVelocity[i] = (NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection - OldData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds; // in meter per second
                    res.WheelInGrassOrGravel[i] = ((double)NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSurfaceType).In(2, 4);
                }
            }
            return res;
        }
        /// <summary>
        /// Pitch comes from the orientation matrix via Atan2, with 57.296 converting radians to
        /// degrees. Roll and yaw below use the same conversion.
        /// </summary>
        public override double GD_OrientationPitch()
        {
            var mOri = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;
            return (float)Math.Atan2(-mOri[1].z, Math.Sqrt((-mOri[0].z) * (-mOri[0].z) + (-mOri[2].z) * (-mOri[2].z))) * 57.296f;
        }

        public override double GD_OrientationRoll()
        {
            var mOri = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;
            return (float)Math.Atan2(mOri[1].x, Math.Sqrt(mOri[0].x * mOri[0].x + mOri[2].x * mOri[2].x)) * 57.296f;
        }

        /// <summary>
        /// Yaw is the Atan2 of the z entries of the first and third orientation rows.
        /// </summary>
        public override double GD_OrientationYaw()
        {
            var mOri = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;
            return (float)Math.Atan2(mOri[0].z, mOri[2].z) * 57.296f;
        }
    }
}
