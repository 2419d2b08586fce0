/*
 * Turns the SimBin telemetry block from a named shared-memory mapping into the common game data
 * the host reads through the GD_ methods. The constructor starts a reader on the mapping name that
 * each game subclass passes, and GetNewRawData returns its latest block. Each GD_ method then
 * either converts a field of NewData.Raw or returns a fixed value for data the block lacks. The
 * game counts as running while the reader runs and as in a race once completedLaps is zero or
 * more; it is never reported as in menus or paused. Exit stops the reader.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Linq;
using WoteverCommon.Extensions;

namespace SimBin
{
    /// <summary>
    /// The generic arguments tie the raw struct to its reader, so NewData.Raw and
    /// data.GameOldData.Raw are SimBinMMF values.
    /// </summary>
    public class SimBinManager : GameManagerBase<SimBinMMF, SharedMemoryReader<SimBinMMF>>
    {
        public SimBinManager(string mmfName)
        {
            // Reading starts as soon as a manager is built, before any game need be running; Exit
            // is the only place that stops it.
            datareader = new SharedMemoryReader<SimBinMMF>(mmfName);
            datareader.Start();
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Returns a block with every field at its default of zero.
        /// </summary>
        public override SimBinMMF GetDataSample()
        {
            return new SimBinMMF();
        }

        /// <summary>
        /// Maps the raw gear code to text. 0 and anything below -1 give "N", and -1 and 10 give
        /// "R". Every other value gives its digits, so 3 gives "3" and 11 gives "11".
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == 0 || gear < -1)
                return "N";
            else if (gear == -1 || gear == 10)
                return "R";
            else
                return gear.ToString();
        }

        /// <summary>
        /// A negative completedLaps means not in a race, while 0 on the first lap already counts as
        /// racing.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.completedLaps >= 0;
        }

        /// <summary>
        /// Members marked NotAvailable here mostly return a fixed 0, null, TimeSpan.Zero or empty
        /// string, as the block has no field for them.
        /// </summary>
        [NotAvailable()]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Passes TimeSpan.Zero as the helper's second argument, as GD_CurrentLapTime does and
            // GD_LastLapTime does not.
            return TimeSpanFromSeconds(NewData.Raw.lapTimeBest, TimeSpan.Zero);
        }

        [NotAvailable()]
        protected override double GD_Brake()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_TyrePressureRearRight()
        {
            return 0.0;
        }

        protected override double[] GD_CarCoordinates()
        {
            // X and Y pass through and only Z flips sign: a carCGLocZ of 12.5 is reported as
            // -12.5.
            return new double[] { NewData.Raw.carCGLocX, NewData.Raw.carCGLocY, -NewData.Raw.carCGLocZ };
        }

        [NotAvailable()]
        protected override double GD_CarDamage1()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage2()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage3()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage4()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override double GD_CarDamage5()
        {
            return 0.0;
        }

        [NotAvailable()]
        protected override string GD_CarModel()
        {
            return null;
        }

        [NotAvailable()]
        protected override double GD_Clutch()
        {
            return 0.0;
        }

        /// <summary>
        /// Passed on unchanged, including the negative values that IsGameInRace reads as out of
        /// race.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.completedLaps;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.lapTimeCurrent, TimeSpan.Zero);
        }

        [NotAvailable()]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable()]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        [NotAvailable()]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable()]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable()]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        protected override double GD_OilPressure()
        {
            // 14.5038 is the number of psi in one bar, so a raw 4 is reported as about 58.0.
            return NewData.Raw.engineOilPressure * 14.5038;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.engineOilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.engineWaterTemp;
        }

        [NotAvailable()]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.fuel; //Fuel left in tank
        }

        [NotAvailable()]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_Throttle()
        {
            return 0;
        }

        protected override string GD_Gear()
        {
            // Gear text comes from GetGear, so the codes below -1 and 10 get the same N and R
            // mapping here.
            return GetGear(NewData.Raw.gear);
        }

        [NotAvailable()]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            // Calls the helper with a single argument, unlike the best and current lap times,
            // which pass TimeSpan.Zero.
            return TimeSpanFromSeconds(NewData.Raw.lapTimePrevious);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.fuelCapacityLiters; //Tank capacity
        }

        protected override double GD_MaxRpm()
        {
            // Converts radians per second to RPM with 60/(2π), truncates to an int, and keeps at
            // least 100. For example, 523.6 gives 5000 and 0 gives 100.
            return Math.Max(100, (int)(NewData.Raw.maxEngineRPS * 9.54929659643));
        }
        protected override int GD_MaxGears()
        {
            // The block has no gear count, so this is fixed at 0.
            return 0;
        }

        [NotAvailable()]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_Position()
        {
            return NewData.Raw.position;
        }

        [NotAvailable()]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            // Uses the same radians-per-second to RPM factor as GD_MaxRpm but with no truncation
            // or floor, so 100 gives about 954.93.
            return NewData.Raw.rpm * 9.5492965855;
        }

        [NotAvailable()]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable()]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        protected override double GD_SpeedKmh()
        {
            // Example: 50 gives 180.
            return NewData.Raw.carSpeed * 3.6; //m/s to km/h
        }

        [NotAvailable()]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override int GD_TotalLaps()
        {
            // Passed on unchanged from the block.
            return NewData.Raw.numberOfLaps;
        }

        [NotAvailable()]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        [NotAvailable()]
        protected override string GD_TrackName()
        {
            return null;
        }

        [NotAvailable()]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_Turbo()
        {
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Averages the three readings of each tyre: 80, 85 and 90 give 85.
            return (NewData.Raw.tirefrontleft1 + NewData.Raw.tirefrontleft2 + NewData.Raw.tirefrontleft3) / 3.0;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            // Same three-reading average for the front right tyre.
            return (NewData.Raw.tirefrontright1 + NewData.Raw.tirefrontright2 + NewData.Raw.tirefrontright3) / 3.0;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            // Same three-reading average for the rear left tyre.
            return (NewData.Raw.tirerearleft1 + NewData.Raw.tirerearleft2 + NewData.Raw.tirerearleft3) / 3.0;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            // Same three-reading average for the rear right tyre.
            return (NewData.Raw.tirerearright1 + NewData.Raw.tirerearright2 + NewData.Raw.tirerearright3) / 3.0;
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // On every tyre, reading 1 is reported as inner, 2 as middle and 3 as outer.
            return NewData.Raw.tirefrontleft1;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.tirefrontleft2;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.tirefrontleft3;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.tirefrontright1;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.tirefrontright2;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.tirefrontright3;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.tirerearleft1;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.tirerearleft2;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.tirerearleft3;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.tirerearright1;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.tirerearright2;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.tirerearright3;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable()]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }


        protected override SimBinMMF GetNewRawData()
        {
            // The reader's current block becomes the new raw sample.
            return datareader.Data();
        }

        [NotAvailable()]
        public override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable()]
        public override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable()]
        public override double GD_OrientationYaw()
        {
            return 0;
        }

        [NotAvailable()]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable()]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        [NotAvailable()]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        protected override bool IsGameInMenus()
        {
            // Fixed at false, like IsGamePaused, so the host only sees running or not running.
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            // The running state comes from the reader alone.
            return datareader.IsRunning;
        }

        /// <summary>
        /// Nothing to prepare before parsing, because every GD_ method reads the raw block
        /// directly.
        /// </summary>
        protected override void PreParseData()
        {
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Declares the feedback channels this manager offers, including the
            // DirectSuspensionFeedback values filled in GD_FeedbackData.
            return new FeedbackCapabilities()
            {
                Speed = true,
                Brake = true,
                Gear = true,
                RPM = true,
                Coordinates = true,
                DirectSuspensionFeedback = true
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Builds per-wheel suspension feedback from the previous sample. Vertical acceleration
            // is the shake, and lateral acceleration shifts it between wheels 0 and 2 on one side
            // and 1 and 3 on the other.
            var feedback = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };

            // The previous sample is read, so the feedback trails the live data by one update; the
            // first sample has none.
            if (data.GameOldData == null)
                return feedback;
            float shake = data.GameOldData.Raw.vertical;
            // Limiting lateral to ±14 keeps each side's weight between 0 and 2 before its own
            // clamp to 0 to 1.
            float lat = data.GameOldData.Raw.lateral.Clamp(-14f, 14f);

            // Example with shake 10 and lat 7: wheels 0 and 2 get 10 × 0.5 × 0.2 = 1.0, and wheels
            // 1 and 3 get 10 × 1 × 0.2 = 2.0. At lat 0, all four get 2.0.
            feedback.DirectSuspensionFeedback[0] = feedback.DirectSuspensionFeedback[2] = shake * ((-lat + 14f) / 14f).Clamp(0f, 1f) * 0.2;
            // Because the weight is clamped at 1, the side favoured by lateral never rises above
            // its straight-line value; only the other side shrinks, down to 0 at ±14.
            feedback.DirectSuspensionFeedback[1] = feedback.DirectSuspensionFeedback[3] = shake * ((lat + 14f) / 14f).Clamp(0f, 1f) * 0.2;

            return feedback;
        }
    }
}
