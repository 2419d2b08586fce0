/*
 * Turns the game's shared-memory telemetry struct into the values a dashboard and force-feedback
 * layer ask for. GetNewRawData pulls a fresh struct copy from PCars2Reader, and the getters then
 * read NewData.Raw, changing units where needed (fractions to percent, kelvin to Celsius, kPa to
 * psi, m/s to km/h). Per-player values come from one participant slot, which GetParticipantIndex
 * resolves on each call and keeps stable through the oldplayerName field. The constructor starts
 * the reader's connection attempts, and Exit stops them. Feedback data also compares the previous
 * sample with the current one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using GameReaderCommon;
using log4net;
using Newtonsoft.Json;
using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2.Reader;
using System.Linq;
using GameReaderCommon.Feedback;

namespace PCarsSharedMemory.PC2 {

    /// <summary>
    /// Maps shared-memory telemetry from the game onto the common dashboard getters; every getter
    /// reads NewData.Raw, so a value is only as fresh as the last struct copied by the reader.
    /// </summary>
    public class PCars2Manager : GameManagerBase<PCars2APIStruct, PCars2Reader> {
        /// <summary>
        /// Fixed scale for the energy store that GD_ERSStored is read against, so a stored value of
        /// 40 shows as 40 of 100.
        /// </summary>
        protected override double GD_ERSMax() {
            return 100;
        }

        protected override double GD_ERSStored() {
            // Returned unscaled against a fixed maximum of 100, so the boost amount is treated as
            // already being a 0..100 value.
            return NewData.Raw.mBoostAmount;
        }

        protected override double GD_Handbrake() {
            // Pedal and handbrake inputs arrive as 0..1 fractions; multiplying by 100 gives
            // percent, e.g. 0.35 becomes 35.
            return NewData.Raw.mHandBrake * 100;
        }

        /// <summary>
        /// Marked not available and returns null, so callers see no value instead of an engine map
        /// number.
        /// </summary>
        [NotAvailable]
        protected override int? GD_EngineMap() {
            return null;
        }

        /// <summary>
        /// Orange is never raised, so this stays 0 even when other flags are set.
        /// </summary>
        [NotAvailable]
        protected override int GD_Flag_Orange() {
            return 0;
        }

        /// <summary>
        /// Gear count is passed straight through; GD_Gear separately turns the current gear into
        /// text through GetGear.
        /// </summary>
        protected override int GD_MaxGears() {
            return NewData.Raw.mNumGears;
        }
        /// <summary>
        /// Both turn indicators are always reported as off.
        /// </summary>
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() {
            return 0;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorRight() {
            return 0;
        }
        /// <summary>
        /// Always false, so a menus state is never reported; race and pause state come from
        /// IsGameInRace and IsGamePaused instead.
        /// </summary>
        protected override bool IsGameInMenus() {
            return false;
        }

        protected override bool IsPreviousLapTest() {
            // Also treats the previous lap as a test when the lap number has not changed between
            // the two samples.
            return base.IsPreviousLapTest() || data.NewData.CurrentLap == data.OldData.CurrentLap;
        }

        /// <summary>
        /// Name of the driver last found at the viewed slot. GetParticipantIndex writes it and
        /// later uses it to find the same driver by name when the viewed slot no longer matches. It
        /// is null until the first match.
        /// </summary>
        private string oldplayerName;

        /// <summary>
        /// The reader begins its once-a-second connection attempts here, so getters can run before
        /// the shared memory is open; IsGameRunning reports whether that connection exists.
        /// </summary>
        public PCars2Manager() {
            datareader = new PCars2Reader();
            datareader.Start();
        }

        /// <summary>
        /// Game gear 0 is neutral and -1 is reverse; any other value is shown as its number.
        /// </summary>
        public static string GetGear(int gear) {
            // For example 3 gives "3" and -1 gives "R"; values below -1 reach the last branch and
            // show as negative numbers.
            if (gear == 0) {
                return "N";
            } else if (gear == -1) {
                return "R";
            } else {
                return gear.ToString();
            }
        }

        /// <summary>
        /// Stopping the reader also marks it disconnected, so IsGameRunning reports false afterward
        /// and no reconnect is attempted.
        /// </summary>
        public override void Exit() {
            datareader.Stop();
        }

        /// <summary>
        /// Orientation components arrive in radians; index 0 is used as pitch and converted to
        /// degrees, so 0.1 rad gives about 5.73.
        /// </summary>
        public override double GD_OrientationPitch() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[0]); //not sure if that's the right value
        }

        /// <summary>
        /// Roll uses index 2 and is negated after conversion, so 0.1 rad gives about -5.73 degrees.
        /// </summary>
        public override double GD_OrientationRoll() {
            return - GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[2]); //not sure if that's the right value
        }

        /// <summary>
        /// Yaw uses index 1 and keeps its sign.
        /// </summary>
        public override double GD_OrientationYaw() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[1]); //not sure if that's the right value
        }

        /// <summary>
        /// Arrays are sized to match the fixed-length marshalled fields so a blank sample can be
        /// indexed without null or range errors.
        /// </summary>
        public override PCars2APIStruct GetDataSample() {
            return new PCars2APIStruct {
                mOrientation = new float[3],
                mLocalVelocity = new float[3],
                mWorldVelocity = new float[3],
                mAngularVelocity = new float[3],
                mLocalAcceleration = new float[3],
                mWorldAcceleration = new float[3],
                mExtentsCentre = new float[3],
                mTyreFlags = new uint[4],
                mTerrain = new uint[4],
                mTyreY = new float[4],
                mTyreRPS = new float[4],
                mTyreSlipSpeed = new float[4],
                mTyreTemp = new float[4],
                mTyreGrip = new float[4],
                mTyreHeightAboveGround = new float[4],
                mTyreLateralStiffness = new float[4],
                mTyreWear = new float[4],
                mBrakeDamage = new float[4],
                mSuspensionDamage = new float[4],
                mBrakeTempCelsius = new float[4],
                mTyreTreadTemp = new float[4],
                mTyreLayerTemp = new float[4],
                mTyreCarcassTemp = new float[4],
                mTyreRimTemp = new float[4],
                mTyreInternalAirTemp = new float[4],
                mWheelLocalPositionY = new float[4],
                mSuspensionTravel = new float[4],
                mSuspensionVelocity = new float[4],
                mAirPressure = new float[4],
                mTyreCompound = new PCarsTyreCompoundStruct[4],
                mWings = new float[2]
            };
        }

        /// <summary>
        /// These flags match the channels GD_FeedbackData fills (suspension velocity, slip, wheel
        /// rotation, rumble, TC and ABS). WheelsSpeed and GearGrinding are declared unavailable.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() {
            return new FeedbackCapabilities {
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
                ABSActive = true,
                TCActive = true
            };
        }

        /// <summary>
        /// Builds one feedback snapshot from the current and previous samples. When the guard
        /// fails, the returned object carries only the default max speed.
        /// </summary>
        protected override FeedbackData GD_FeedbackData() {
            // Feedback is only computed while moving above 1 km/h and with a previous sample,
            // because the suspension velocity below needs the old values and a time step.
            bool gameRunningWithPlayerControl = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            // The default max speed is set before the guard, so it is present whether or not live
            // values follow.
            FeedbackData result = new FeedbackData {
                DefaultMaxSpeed = 150
            };
            if (gameRunningWithPlayerControl) {
                // TC and ABS state come from the same car-flags bit tests that the dashboard
                // getters use.
                result.TCActive = GD_TCActive();
                result.ABSActive = GD_ABSActive();
                // Worked example: a wheel height change of 0.002 between samples 0.02 s apart
                // gives 0.1 per second, reported as 100.
                for (int i = 0; i < 4; i++) {
                    // Rate of change of wheel height between two samples, times 1000; a zero time
                    // step between packets would divide by zero here.
                    result.SuspensionVelocity[i] = (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                }
                for (int i = 0; i < 4; i++) {
                    // Slip speed is divided by 10, so a raw 5.0 becomes 0.5.
                    result.WheelSlip[i] = data.GameNewData.Raw.mTyreSlipSpeed[i] / 10;
                }
                for (int i = 0; i < 4; i++) {
                    // Sign is flipped so that wheel rotation comes out with the opposite sign to
                    // the raw value.
                    result.WheelRPS[i] = -data.GameNewData.Raw.mTyreRPS[i];
                }
                for (int i = 0; i < 4; i++) {
                    // Matches on the enum name text, so any terrain whose name contains RUMBLE,
                    // GRASS or GRAVEL counts as rumble.
                    string terrain = ((eTerrain)data.GameNewData.Raw.mTerrain[i]).ToString();
                    result.WheelRumble[i] = (terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL")) ? 1 : 0;
                }
            }
            return result;
        }

        public override bool IsGameInRace() {
            // Game states of 4 or above count as in race as well as the two in-game flags.
            return ((eGameState) NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED) ||
                   ((eGameState) NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PLAYING) ||
                   NewData.Raw.mGameState >= 4;
        }

        /// <summary>
        /// ABS counts as active when the CAR_ABS bit is set in the car flags; all other bits are
        /// ignored.
        /// </summary>
        protected override int GD_ABSActive() {
            return ((eCarFlags) NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_ABS) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel() {
            return 0;
        }

        protected override double GD_AirTemperature() {
            return NewData.Raw.mAmbientTemperature;
        }

        protected override TimeSpan GD_AllTimeBest() {
            return TimeSpanFromSeconds(NewData.Raw.mPersonalFastestLapTime, TimeSpan.Zero);
        }

        protected override TimeSpan GD_BestLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.mSessionFastestLapTime, TimeSpan.Zero);
        }


        /// <summary>
        /// Pedal fraction as percent: 0.8 gives 80.
        /// </summary>
        protected override double GD_Brake() {
            return NewData.Raw.mBrake * 100;
        }

        protected override double? GD_BrakeBias() {
            // Raw bias is a 0..1 fraction; this shows the complement in percent, e.g. 0.42 becomes
            // 58.0.
            return Math.Round(100 - NewData.Raw.mBrakeBias * 100, 1);
        }

        /// <summary>
        /// Per-wheel arrays are indexed front left, front right, rear left, rear right, the same
        /// order used by every per-wheel getter in this class.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft() {
            return NewData.Raw.mBrakeTempCelsius[0];
        }

        protected override double GD_BrakeTemperatureFrontRight() {
            return NewData.Raw.mBrakeTempCelsius[1];
        }

        protected override double GD_BrakeTemperatureRearLeft() {
            return NewData.Raw.mBrakeTempCelsius[2];
        }

        protected override double GD_BrakeTemperatureRearRight() {
            return NewData.Raw.mBrakeTempCelsius[3];
        }

        /// <summary>
        /// Player position comes from the participant entry. The z axis is negated, the same flip
        /// GD_Opponents applies, so player and opponent coordinates share one frame.
        /// </summary>
        protected override double[] GD_CarCoordinates() {
            int participantIndex = GetParticipantIndex();
            // A world position summing to exactly zero is taken as no position and yields null.
            if (participantIndex >= 0 && NewData.Raw.mParticipantData[participantIndex].mWorldPosition.Sum() != 0) {
                return new double[] {
                    NewData.Raw.mParticipantData[participantIndex].mWorldPosition[0],
                    NewData.Raw.mParticipantData[participantIndex].mWorldPosition[1],
                    -NewData.Raw.mParticipantData[participantIndex].mWorldPosition[2]
                };
            }
            return null;
        }

        /// <summary>
        /// Damage values are 0..1 fractions scaled to percent, so an engine damage of 0.25 shows
        /// 25.
        /// </summary>
        protected override double GD_CarDamage1() {
            return NewData.Raw.mEngineDamage*100;
        }

        protected override double GD_CarDamage2() {
            return NewData.Raw.mAeroDamage * 100;
        }

        /// <summary>
        /// Averages the four per-wheel brake damage values: 0.1, 0.1, 0.3 and 0.3 give 0.2, shown
        /// as 20.
        /// </summary>
        protected override double GD_CarDamage3() {
            return NewData.Raw.mBrakeDamage.Average()*100;
        }

        protected override double GD_CarDamage4() {
            return NewData.Raw.mSuspensionDamage.Average() * 100;
        }

        [NotAvailable]
        protected override double GD_CarDamage5() {
            return 0;
        }

        protected override string GD_CarModel() {
            return NewData.Raw.mCarName;
        }

        protected override double GD_Clutch() {
            return NewData.Raw.mClutch * 100;
        }

        /// <summary>
        /// When the player cannot be found, the result is 0 laps.
        /// </summary>
        protected override int GD_CompletedLaps() {
            int participantIndex = GetParticipantIndex();
            if (participantIndex >= 0) {
                // The current lap counts from 1, so completed laps are one less.
                return ((int)NewData.Raw.mParticipantData[participantIndex].mCurrentLap) - 1;
            }
            return 0;
        }

        protected override TimeSpan GD_CurrentLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.mCurrentTime, TimeSpan.Zero);
        }

        /// <summary>
        /// Example: a raw sector of 1 gives 2, and a negative raw value is lifted to 0 and gives 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex() {
            int participantIndex = GetParticipantIndex();
            if (participantIndex >= 0) {
                // The game sector is clamped to at least 0 and shifted to count from 1, so 0 means
                // no participant was found.
                return Math.Max(0, NewData.Raw.mParticipantData[participantIndex].mCurrentSector) + 1;
            }
            return 0;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() {
            return null;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable() {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled() {
            return 0;
        }

        protected override double GD_EngineTorque() {
            return NewData.Raw.mEngineTorque;
        }

        /// <summary>
        /// Black, blue, checkered and green each test the highest-flag code for one value, while
        /// white and yellow each accept either of two codes. The codes do not overlap, so at most
        /// one flag getter returns 1 for a sample.
        /// </summary>
        protected override int GD_Flag_Black() {
            return NewData.Raw.mHighestFlagColour == 10 ? 1 : 0;
        }

        protected override int GD_Flag_Blue() {
            return NewData.Raw.mHighestFlagColour == 2 ? 1 : 0;
        }

        protected override int GD_Flag_Checkered() {
            return NewData.Raw.mHighestFlagColour == 11 ? 1 : 0;
        }

        protected override int GD_Flag_Green() {
            return NewData.Raw.mHighestFlagColour == 1 ? 1 : 0;
        }

        protected override int GD_Flag_White() {
            return NewData.Raw.mHighestFlagColour == 4 || NewData.Raw.mHighestFlagColour == 3 ? 1 : 0;
        }

        protected override int GD_Flag_Yellow() {
            return NewData.Raw.mHighestFlagColour == 6 || NewData.Raw.mHighestFlagColour == 7 ? 1 : 0;
        }

        protected override double GD_Fuel() {
            // Fuel level is a fraction of capacity; 0.5 of a 100 litre tank gives 50.
            return NewData.Raw.mFuelLevel * NewData.Raw.mFuelCapacity;
        }

        /// <summary>
        /// The static GetGear turns the raw gear number into N, R or a digit string.
        /// </summary>
        protected override string GD_Gear() {
            return GetGear(NewData.Raw.mGear);
        }

        /// <summary>
        /// Tests the raw pit mode against two numeric codes, whereas GD_IsInPitLane matches named
        /// enum values.
        /// </summary>
        protected override int GD_IsInPit() {
            return NewData.Raw.mPitMode == 2 || NewData.Raw.mPitMode == 4 ? 1 : 0;
        }

        protected override int GD_IsInPitLane() {
            // Three named pit modes count as being in the pit lane; any other value, including
            // ones the enum does not name, gives 0.
            switch ((ePitMode) NewData.Raw.mPitMode) {
                case ePitMode.PIT_MODE_DRIVING_INTO_PITS:
                case ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS:
                case ePitMode.PIT_MODE_IN_PIT:
                    return 1;
                default:
                    return 0;
            }
        }

        protected override TimeSpan GD_LastLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.mLastLapTime, TimeSpan.Zero);
        }

        /// <summary>
        /// Capacity is the same figure GD_Fuel multiplies by, so fuel divided by max fuel equals
        /// the raw fuel fraction.
        /// </summary>
        protected override double GD_MaxFuel() {
            return NewData.Raw.mFuelCapacity;
        }

        protected override double GD_MaxRpm() {
            return NewData.Raw.mMaxRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo() {
            return 0;
        }

        protected override double GD_OilPressure() {
            // kPa to psi: 200 kPa gives about 29.0 psi.
            return NewData.Raw.mOilPressureKPa * 0.145038;
        }

        protected override double GD_OilTemperature() {
            return NewData.Raw.mOilTempCelsius;
        }

        /// <summary>
        /// Builds one entry per active slot, up to the participant count. The per-car arrays (car
        /// names, class names, lap and sector times, pit modes) are indexed with the same slot
        /// number as the participant data, so those arrays must line up slot for slot.
        /// </summary>
        protected override List<Opponent> GD_Opponents() {
            List<Opponent> opponents = new List<Opponent>();
            int participantIndex = GetParticipantIndex();
            // Only active participants are listed, and the player is included with IsPlayer set.
            for (var ii = 0; ii < NewData.Raw.mNumParticipants; ii++) {
                if (NewData.Raw.mParticipantData[ii].mIsActive) {
                    // TrackPositionPercent is the lap distance over the track length, e.g. 1500
                    // into a 5000 track gives 0.3. Last-lap sector times are always left null.
                    opponents.Add(new Opponent {
                        Coordinates = new double[] {
                            NewData.Raw.mParticipantData[ii].mWorldPosition[0],
                            NewData.Raw.mParticipantData[ii].mWorldPosition[1],
                            -NewData.Raw.mParticipantData[ii].mWorldPosition[2]
                        },
                        Name = NewData.Raw.mParticipantData[ii].GetName(),
                        CarName = NewData.Raw.mCarNames[ii].value,
                        Position = (int) NewData.Raw.mParticipantData[ii].mRacePosition,
                        IsPlayer = ii == participantIndex,
                        BestLapTime = TimeSpanFromSeconds(NewData.Raw.mFastestLapTimes[ii], TimeSpan.Zero),
                        CarClass = NewData.Raw.mCarClassNames[ii].value,
                        IsCarInPit = NewData.Raw.mPitModes[ii] != 0,
                        IsCarInPitLane = NewData.Raw.mPitModes[ii] != 0,
                        LastLapTime = TimeSpanFromSeconds(NewData.Raw.mLastLapTimes[ii], TimeSpan.Zero),
                        CurrentLap = (int)NewData.Raw.mParticipantData[ii].mCurrentLap,
                        TrackPositionPercent = NewData.Raw.mParticipantData[ii].mCurrentLapDistance / NewData.Raw.mTrackLength,
                        BestLapSector1 = NewData.Raw.mFastestSector1Times[ii],
                        BestLapSector2 = NewData.Raw.mFastestSector2Times[ii],
                        BestLapSector3 = NewData.Raw.mFastestSector3Times[ii],
                        LastLapSector1 = null,
                        LastLapSector2 = null,
                        LastLapSector3 = null,
                    });
                }
            }
            return opponents;
        }

        /// <summary>
        /// Any pit mode above 0 counts as limiter on, so this is 1 in every nonzero pit state.
        /// </summary>
        protected override int GD_PitLimiterOn() {
            return NewData.Raw.mPitMode > 0 ? 1 : 0;
        }

        /// <summary>
        /// Race position comes from the player's participant entry; the result is 0 when the player
        /// cannot be found.
        /// </summary>
        protected override int GD_Position() {
            int participantIndex = GetParticipantIndex();
            if (participantIndex >= 0) {
                return (int)NewData.Raw.mParticipantData[participantIndex].mRacePosition;
            }
            return 0;
        }

        protected override double GD_RoadTemperature() {
            return NewData.Raw.mTrackTemperature;
        }

        protected override double GD_Rpms() {
            return NewData.Raw.mRPM;
        }

        /// <summary>
        /// Shown only once the car is past sector 1 (index above 1) and the game reports a positive
        /// time, otherwise null. For example, index 2 with 31.2 gives 31.2 seconds.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time() {
            if (GD_CurrentSectorIndex() > 1 && NewData.Raw.mCurrentSector1Time > 0) {
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector1Time);
            }
            return null;
        }

        /// <summary>
        /// Example: sector times of 30.0 and 28.5 give 58.5 seconds. Outside sector 3, or with a
        /// non-positive sector 2 time, the result is null.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time() {
            if (GD_CurrentSectorIndex() > 2 && NewData.Raw.mCurrentSector2Time > 0) {
                // Reported as the elapsed time to the end of sector 2, so sectors 1 and 2 are
                // summed.
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector2Time + NewData.Raw.mCurrentSector1Time);
            }
            return null;
        }

        protected override TimeSpan GD_SessionTimeLeft() {
            // Negative remaining time is clamped to zero.
            return TimeSpanFromSeconds(Math.Max(NewData.Raw.mEventTimeRemaining, 0), null);
        }

        /// <summary>
        /// Shows the session state's enum name with the SESSION_ prefix removed; a numeric value
        /// the enum does not define prints as its number.
        /// </summary>
        protected override string GD_SessionTypeName() {
            return ((eSessionState) NewData.Raw.mSessionState).ToString().Replace("SESSION_", "");
        }

        /// <summary>
        /// Speed arrives in metres per second; times 3.6 gives km/h, so 20 becomes 72. The feedback
        /// guard compares this against 1.
        /// </summary>
        protected override double GD_SpeedKmh() {
            return data.GameNewData.Raw.mSpeed * 3.6;
        }

        [NotAvailable]
        protected override int GD_TCActive() {
            return ((eCarFlags) NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_TC) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel() {
            return 0;
        }

        protected override double GD_Throttle() {
            return NewData.Raw.mThrottle * 100;
        }

        protected override int GD_TotalLaps() {
            return (int)NewData.Raw.mLapsInEvent;
        }

        protected override string GD_TrackConfig() {
            return NewData.Raw.mTrackVariation;
        }

        protected override double GD_TrackLength() {
            return NewData.Raw.mTrackLength;
        }

        protected override string GD_TrackName() {
            return NewData.Raw.mTrackLocation;
        }

        protected override double GD_Turbo() {
            // Pa to bar: 150000 Pa gives 1.5.
            return NewData.Raw.mTurboBoostPressure / 100000;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() {
            return 0;
        }

        protected override double GD_TyrePressureFrontLeft() {
            // Same factor as kPa to psi; 180 kPa gives about 26.1 psi.
            return NewData.Raw.mAirPressure[0] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight() {
            return NewData.Raw.mAirPressure[1] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft() {
            return NewData.Raw.mAirPressure[2] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight() {
            return NewData.Raw.mAirPressure[3] * 0.000145038 * 1000;
        }

        /// <summary>
        /// The plain tyre temperature is passed through without the kelvin conversion that the
        /// inner, middle and outer getters apply.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() {
            return NewData.Raw.mTyreTemp[0];
        }

        protected override double GD_TyreTemperatureFrontLeftInner() {
            // These layer temperatures arrive in kelvin; subtracting 273.15 gives Celsius.
            return (NewData.Raw.mTyreRimTemp[0]) - 273.15;
        }

        /// <summary>
        /// Middle reads the layer temperature and outer reads the carcass temperature; 353.15 K
        /// shows as 80 °C.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftMiddle() {
            return (NewData.Raw.mTyreLayerTemp[0]) - 273.15;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter() {
            return (NewData.Raw.mTyreCarcassTemp[0]) - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRight() {
            return NewData.Raw.mTyreTemp[1];
        }

        protected override double GD_TyreTemperatureFrontRightInner() {
            return (NewData.Raw.mTyreRimTemp[1]) - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle() {
            return (NewData.Raw.mTyreLayerTemp[1]) - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRightOuter() {
            return (NewData.Raw.mTyreCarcassTemp[1]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeft() {
            return NewData.Raw.mTyreTemp[2];
        }

        protected override double GD_TyreTemperatureRearLeftInner() {
            return (NewData.Raw.mTyreRimTemp[2]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle() {
            return (NewData.Raw.mTyreLayerTemp[2]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeftOuter() {
            return (NewData.Raw.mTyreCarcassTemp[2]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearRight() {
            return NewData.Raw.mTyreTemp[3];
        }

        protected override double GD_TyreTemperatureRearRightInner() {
            return (NewData.Raw.mTyreRimTemp[3]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearRightMiddle() {
            return (NewData.Raw.mTyreLayerTemp[3]) - 273.15;
        }

        protected override double GD_TyreTemperatureRearRightOuter() {
            return (NewData.Raw.mTyreCarcassTemp[3]) - 273.15;
        }

        protected override double GD_TyreWearFrontLeft() {
            // Raw wear rises from 0 as the tyre wears, so this reports the remaining percent; 0.2
            // wear shows 80.
            return 100 - NewData.Raw.mTyreWear[0] * 100;
        }

        protected override double GD_TyreWearFrontRight() {
            return 100 - NewData.Raw.mTyreWear[1] * 100;
        }

        protected override double GD_TyreWearRearLeft() {
            return 100 - NewData.Raw.mTyreWear[2] * 100;
        }

        protected override double GD_TyreWearRearRight() {
            return 100 - NewData.Raw.mTyreWear[3] * 100;
        }

        protected override double GD_WaterTemperature() {
            return NewData.Raw.mWaterTempCelsius;
        }

        /// <summary>
        /// Fetches a new struct copy on each call. The reader throws its not-started exception when
        /// disconnected, and when a read fails it also releases the mapping and restarts its retry
        /// timer.
        /// </summary>
        protected override PCars2APIStruct GetNewRawData() {
            return datareader.GetData();
        }

        protected override bool IsGamePaused() {
            // A negative viewed index means no car is being viewed and is treated as paused.
            return NewData.Raw.mViewedParticipantIndex < 0 || ((eGameState) NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED);
        }

        /// <summary>
        /// Running means the reader holds an open mapping; this turns false after Exit or after a
        /// failed read.
        /// </summary>
        protected override bool IsGameRunning() {
            return CheckGameRunning();
        }

        /// <summary>
        /// Nothing to prepare before parsing, because every getter reads the raw struct directly.
        /// </summary>
        protected override void PreParseData() {
        }

        private bool CheckGameRunning() {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Returns the array slot of the player's participant, or -1 when it cannot be resolved.
        /// The getters that index the player's entry check for a non-negative result first, while
        /// GD_Opponents only compares slots against it.
        /// </summary>
        private int GetParticipantIndex() {
            try {
                // Keeps following the viewed index while it names the same driver as in the
                // previous sample; otherwise the driver remembered by name is searched for, so a
                // change of viewed car does not switch the player.
                if (data.OldData == null || (NewData.Raw.mParticipantData.Length > NewData.Raw.mViewedParticipantIndex && NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].GetName() == OldData.Raw.mParticipantData[OldData.Raw.mViewedParticipantIndex].GetName())) {
                    if (NewData.Raw.mParticipantData.Length < NewData.Raw.mViewedParticipantIndex) {
                        return -1;
                    }
                    // The name is refreshed on every matching sample, so the fallback search
                    // always uses the latest name.
                    oldplayerName = NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].GetName();
                    return NewData.Raw.mViewedParticipantIndex;
                } else if (oldplayerName != null) {
                    for (int i = 0; i < NewData.Raw.mParticipantData.Length; i++) {
                        if (NewData.Raw.mParticipantData[i].GetName() == oldplayerName) {
                            return i;
                        }
                    }
                }
            } catch (Exception ex) {
                // Any indexing failure is logged and falls through to -1, which callers treat as
                // no player.
                SimHub.Logging.Current.Info($"Error when finding current opponent NewData.Raw.mViewedParticipantIndex {NewData.Raw.mViewedParticipantIndex} {ex.ToString()}");
            }
            // Reached when the viewed slot no longer matches and the remembered driver is absent,
            // or after a caught exception.
            return -1;
        }
    }
}
