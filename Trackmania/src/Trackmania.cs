/*
 * Adapts the shared-memory telemetry snapshot to the base manager's per-field getters. The
 * constructor creates a TrackmaniaReader and starts its connection polling. GetNewRawData pulls
 * each STelemetry sample from it, and the GD_ methods read fields of NewData.Raw, returning fixed
 * zeros, nulls or empty values where the snapshot has no matching data. PreParseData compares the
 * previous and current samples to detect a finished race and updates lapNumber, bestTime and
 * lastLapTime, which IsGameInRace clears whenever the game state is neither running nor paused.
 * Orientation getters wrap radian angles into signed degrees, and GD_FeedbackData derives wheel
 * slip and suspension velocity.
 */
using System;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Microsoft.VisualBasic;
using Trackmania.MMF;
using WoteverCommon.Extensions;

namespace Trackmania
{
    /// <summary>
    /// The base type parameters tie raw samples to STelemetry and the data source to
    /// TrackmaniaReader; Exit stops the reader's retry timer.
    /// </summary>
    public class TrackmaniaManager : GameManagerBase<STelemetry, TrackmaniaReader>
    {
        /// <summary>
        /// Incremented once per running-to-finished transition in PreParseData and reset to zero by
        /// IsGameInRace; reported as completed laps.
        /// </summary>
        private int lapNumber;

        /// <summary>
        /// Starting the reader here means connection attempts begin at construction rather than on
        /// the first data request.
        /// </summary>
        public TrackmaniaManager()
        {
            this.datareader = new TrackmaniaReader();
            this.datareader.Start();
        }

        /// <summary>
        /// Builds text from a fixed-size char buffer by dropping trailing NUL padding and then
        /// surrounding whitespace; for example 'A','1',' ',NUL,NUL gives "A1".
        /// </summary>
        public static string getNameFromBytes(char[] name)
        {
            return new string(name).TrimEnd('\0').Trim();
        }

        public override void Exit()
        {
            // Only stops polling and marks the reader disconnected, so later data requests throw;
            // the mapping itself stays open.
            this.datareader.Stop();
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0D;
        }

        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Best finish time this session; TimeSpan.Zero means none yet, which PreParseData treats
        /// as always beatable.
        /// </summary>
        TimeSpan bestTime = TimeSpan.Zero;

        protected override TimeSpan GD_BestLapTime()
        {
            return bestTime;
        }

        protected override double GD_Brake()
        {
            // The game reports braking only as on or off, so the brake value is either 100 or 0.
            return this.NewData.Raw.Vehicle.InputIsBraking?100:0;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0D;
        }

        protected override double[] GD_CarCoordinates()
        {
            // Position is the object translation, passed through in the snapshot's own axis order.
            return new double[]
            {
                this.NewData.Raw.Object.Translation.x,
                this.NewData.Raw.Object.Translation.y,
                this.NewData.Raw.Object.Translation.z, 
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0D;
        }

        protected override string GD_CarModel()
        {
            // The gameplay variant name is reported as the car model.
            return getNameFromBytes(base.NewData.Raw.Game.GameplayVariant);
        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            return 0D;
        }

        protected override int GD_CompletedLaps()
        {
            return this.lapNumber;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Before the start and after the finish the current time reads as zero; only a running
            // race reports Race.Time, taken as milliseconds, so 65432 becomes 1:05.432.
            if(this.NewData.Raw.Race.State != ERaceState.ERaceState_Running)
                return TimeSpan.Zero;
            return TimeSpan.FromMilliseconds(this.NewData.Raw.Race.Time);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The count of checkpoints passed serves as the sector index; Convert.ToInt32 throws
            // OverflowException for counts above int.MaxValue.
            return Convert.ToInt32(base.NewData.Raw.Race.NbCheckpoints);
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
        protected override double GD_OilPressure()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0D;
        }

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
        protected override int GD_Flag_Green()
        {
            return 0;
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

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Fuel()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_Throttle()
        {
            // Gas pedal input is scaled by 100, so an input of 0.5 reads as 50.
            return this.NewData.Raw.Vehicle.InputGasPedal *100f;
        }

        protected override string GD_Gear()
        {
            // Gear is derived from speed, not from EngineCurGear: zero speed gives "N", and
            // otherwise integer division by 100 picks the digit, so 99 gives "0" and 250 gives
            // "2".
            int kmh = (int)GD_SpeedKmh();
            if (kmh < 0)
                return "R";
            if (kmh == 0)
                return "N";
            else
                return (kmh / 100).ToString();
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        /// <summary>
        /// Finish time of the most recent completed race, set by PreParseData and cleared by
        /// IsGameInRace.
        /// </summary>
        private TimeSpan lastLapTime;
        protected override TimeSpan GD_LastLapTime()
        {
            return lastLapTime;
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0D;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0D;
        }

        protected override double GD_Rpms()
        {
            // Raw engine RPM, passed through without scaling.
            return base.NewData.Raw.Vehicle.EngineRpm;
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
            // SpeedMeter is an unsigned integer, so speed arrives in whole-number steps.
            return base.NewData.Raw.Vehicle.SpeedMeter;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        protected override string GD_TrackConfig()
        {
            // The map identifier is reported as the track configuration, and the map name as the
            // track name below.
            return getNameFromBytes(base.NewData.Raw.Game.MapId);
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(base.NewData.Raw.Game.MapName);
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        protected override double GD_Turbo()
        {
            // Turbo ratio is passed through unscaled.
            return base.NewData.Raw.Vehicle.EngineTurboRatio;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Inner, middle and outer readings all repeat the single per-corner value, so each is
            // zero here.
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
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0D;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0D;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Declares which feedback channels this manager fills; SuspensionVelocity and
            // WheelsSlip match the arrays that GD_FeedbackData computes.
            var ret = new FeedbackCapabilities();

            ret.Brake = true;
            ret.Gear = true;
            ret.GearGrinding = false;
            ret.RPM = true; 
            ret.WheelsRumble = false; 
            ret.Speed = true; 
            ret.SuspensionVelocity = true;
            ret.WheelsSlip = true; 
            ret.WheelsSlipDirectMode = true;
            ret.WheelsSpeed = false; 
            ret.WheelsRPS = false; 
            ret.YawPitchRoll = true;

            return ret;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // DefaultMaxSpeed of 200 also serves as the upper bound for the speed-based slip
            // factor below.
            var ret = new FeedbackData()
            {
                DefaultMaxSpeed = 200
            };

            // Feedback stays at defaults unless the game runs, speed exceeds 1 and an earlier
            // sample exists, because suspension velocity needs two samples.
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // A wheel that is not sliding gives 0; a sliding wheel gives the
                    // MathExtensions.Offset result for the current speed within 0 to
                    // DefaultMaxSpeed.
                    ret.WheelSlip[i] = (base.NewData.Raw.Vehicle.WheelsIsSliping[i] ? 1 : 0) * MathExtensions.Offset(0, ret.DefaultMaxSpeed, data.NewData.SpeedKmh, true);
                }

                for (int i = 0; i < 4; i++)
                {
                    // Change in damper length divided by the elapsed seconds between packets; a
                    // drop from 0.30 to 0.28 over 0.02 s gives -1.0 per second.
                    ret.SuspensionVelocity[i] = (base.NewData.Raw.Vehicle.WheelsDamperLen[i] - base.OldData.Raw.Vehicle.WheelsDamperLen[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
            }

            return ret;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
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

        public override double GD_OrientationPitch()
        {
            // The factor 180/π treats the angle as radians and converts it to degrees. Subtracting
            // the truncated whole turns (Conversion.Fix truncates toward zero) keeps the sign, so
            // 7 rad (401.07°) gives 41.07° and -7 rad gives -41.07°.
            return ((base.NewData.Raw.Device.Euler.y * 57.29577951308232D / 360D - Conversion.Fix(base.NewData.Raw.Device.Euler.y * 57.29577951308232D / 360D)) * 360D);
        }

        public override double GD_OrientationRoll()
        {
            // Same wrapping as pitch, with the sign inverted, so 7 rad gives -41.07°.
            return -((base.NewData.Raw.Device.Euler.z * 57.29577951308232D / 360D - Conversion.Fix(base.NewData.Raw.Device.Euler.z * 57.29577951308232D / 360D)) * 360D);
        }

        public override double GD_OrientationYaw()
        {
            // Yaw comes from Euler.x, wrapped like pitch and negated.
            return -((base.NewData.Raw.Device.Euler.x * 57.29577951308232D / 360D - Conversion.Fix(base.NewData.Raw.Device.Euler.x * 57.29577951308232D / 360D)) * 360D);
        }

        protected override bool IsGameInMenus()
        {
            // Menus are never reported here; a menu state shows only as IsGameInRace returning
            // false.
            return false;
        }

        public override bool IsGameInRace()
        {
            // Paused counts as in race, so pausing does not reset the session counters below.
            var retVal = (this.NewData.Raw.Game.State == EGameState.EState_Running || this.NewData.Raw.Game.State == EGameState.EState_Paused );
            if(!retVal)
            {
                // Any other state, including menus or starting, resets lap count and times, so
                // every call outside a race clears them again.
                lapNumber = 0;
                bestTime = TimeSpan.Zero;
                lastLapTime = TimeSpan.Zero;
            }

            return retVal;
        }

        public override STelemetry GetDataSample()
        {
            // The sample is boxed because the helper takes it as a ref object; the unboxed result
            // is returned.
            object structObj = new STelemetry();
            SharedMemoryHelper.FillSharedMemory(ref structObj);
            return (STelemetry)structObj;
        }

        protected override STelemetry GetNewRawData()
        {
            // Throws GameNotStartedException while the reader has no open mapping.
            return this.datareader.Data();
        }

        protected override bool IsGamePaused()
        {
            return base.NewData.Raw.Game.State == EGameState.EState_Paused;
        }

        protected override bool IsGameRunning()
        {
            // Running means only that the mapping was opened, not that a race is in progress.
            return datareader.IsRunning;
        }

        /// <summary>
        /// A race finishing is seen as the state moving from running to finished between two
        /// consecutive samples (none on the first sample); missing that transition means the race
        /// is not counted.
        /// </summary>
        protected override void PreParseData()
        {
            if (this.OldData != null && this.OldData.Raw.Race.State == ERaceState.ERaceState_Running &&
                this.NewData.Raw.Race.State == ERaceState.ERaceState_Finished)
            {
                lapNumber++;
                // The finish time is the largest of all 125 checkpoint slots; with checkpoints at
                // 12000, 25000 and 41000 ms and the rest zero, this gives 41 s.
                var lastTime = TimeSpan.FromMilliseconds(this.NewData.Raw.Race.CheckpointTimes.Max());
                // A zero best means no finish yet, so the first finish always sets it; later
                // finishes replace it only when faster.
                if( lastTime < bestTime || bestTime==TimeSpan.Zero)
                    bestTime = lastTime;
                lastLapTime = lastTime;
            }

        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }
    }
    /// <summary>
    /// Raised by TrackmaniaReader when data is requested before the shared memory is opened or
    /// after Stop.
    /// </summary>
    internal class GameNotStartedException : Exception
    {
        public GameNotStartedException()
            : base("Shared Memory not connected, is Assetto Corsa running and have you run assettoCorsa.Start()?")
        {
        }
    }
}
