/*
 * Maps one Automobilista shared-memory snapshot onto the generic telemetry getters of a game
 * manager and defines two exception types. IsGameRunning reads the memory block into the lastData
 * field, GetNewRawData wraps that stored block with the player's vehicle entry, and each GD_
 * getter then reads from NewData (and sometimes OldData) with unit conversions applied. The
 * green-flag and feedback calculations compare the current sample with the previous one.
 * PreParseData adjusts the previous sample's lap time before parsing, so that small backward steps
 * of the lap clock do not look like a new lap.
 */
using GameReaderCommon;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RfactorReader.AMS;
using WoteverCommon.Extensions;

namespace RfactorReader
{
    /// <summary>
    /// Game manager that feeds AMSSharedMemoryReader output through WrapAMS to the shared telemetry
    /// model. Each getter that has no matching value in the shared memory returns 0 or null.
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\Automobilista\install.pak")]
    public class AutomobilistaManager : GameManagerBase<WrapAMS, AMSSharedMemoryReader>
    {
        /// <summary>
        /// Time of the most recent gamePhase change to 5. It starts at DateTime.MinValue, so no
        /// green flag is reported until such a change has been seen.
        /// </summary>
        private DateTime lastGreen;
        /// <summary>
        /// Latest block read by IsGameRunning. It is null after a failed read, and GetNewRawData
        /// dereferences it.
        /// </summary>
        private AMSShared? lastData;
        /// <summary>
        /// Time of the last failed read. IsGameRunning uses it to pause further reads for two
        /// seconds.
        /// </summary>
        private DateTime lasttry;

        [NotAvailable]
        protected override double GD_Handbrake() { return 0; }
        protected override int GD_MaxGears() { return 0; }
        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            // Records the moment gamePhase changes to 5 between two samples. Staying in phase 5
            // does not refresh the timestamp.
            if (NewData != null && OldData != null && NewData.Raw.Data.gamePhase == 5 && OldData.Raw.Data.gamePhase != 5)
                lastGreen = DateTime.Now;

            // Reports the flag for five seconds after that change. For example, a change seen at
            // 12:00:00 reads as 1 until 12:00:05.
            if ((DateTime.Now - lastGreen).TotalSeconds < 5)
                return 1;
            else
                return 0;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() { return 0; }
        [NotAvailable]
        public override int GD_TurnIndicatorRight() { return 0; }

        /// <summary>
        /// Returns the lapDist value from the shared block, not from the player's vehicle entry.
        /// GD_Opponents divides each car's lapDist by this value to get the car's fraction of the
        /// lap.
        /// </summary>
        protected override double GD_TrackLength() { return NewData.Raw.Data.lapDist; }

        [NotAvailable]
        protected override int? GD_EngineMap() { return null; }


        public AutomobilistaManager()
        {
            // The reader is created here, before IsGameRunning can call ReadGameData on it.
            datareader = new AMSSharedMemoryReader();
        }
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Converts the game's gear number to text: 0 becomes "N" and -1 becomes "R". Any other
        /// number, including other negative values such as -2, is returned as digits.
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }

        /// <summary>
        /// Decodes a zero-padded byte buffer as UTF-8. The trailing NUL characters are stripped
        /// first, because Trim only removes whitespace and leaves '\0' in place. For example, the
        /// bytes "Abc \0\0" become "Abc".
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            return System.Text.Encoding.UTF8.GetString(name).TrimEnd(new char[] { '\0' }).Trim();
        }
        public override void Exit() { }

        public override WrapAMS GetDataSample()
        {

            // Each sample wheel gets a three-slot temperature array, because the tyre getters call
            // Average on it and index slots 0 to 2. The sample also holds two vehicles.
            var nullWheel = new rfWheel[4];
            for (int i = 0; i < 4; i++)
            {
                nullWheel[i].temperature = new float[3];

            }
            return new WrapAMS()
            {
                Data = new AMSShared()
                {
                    wheel = nullWheel,
                    vehicle = new rfVehicleInfo[2]
                },
                CurrentPlayer = new rfVehicleInfo()
            };
        }
        protected override TimeSpan? GD_Sector1Time()
        {
            // The sector 1 time is only reported once the car is in sector 2 or 3.
            if (GD_CurrentSectorIndex() <= 1)
                return null;
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector1, TimeSpan.Zero);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (GD_CurrentSectorIndex() <= 2)
                return null;
            // The curSector values are cumulative from the start of the lap. For example,
            // curSector1 = 30.5 and curSector2 = 62.0 give a sector 2 time of 31.5 s.
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector2 - NewData.Raw.CurrentPlayer.curSector1, TimeSpan.Zero);
        }
        public override bool IsGameInRace()
        {
            // True if the player flag is set or vehicleName has any non-zero byte. When
            // vehicleName is null, the ?. operator yields null, null == false is false, and the
            // result depends on isPlayer alone.
            return NewData.Raw.CurrentPlayer.isPlayer > 0 || NewData.Raw.CurrentPlayer.vehicleName?.All((i) => i == 0) == false;
        }
        [NotAvailable] protected override int GD_ABSActive() { return 0; }
        [NotAvailable] protected override int GD_ABSLevel() { return 0; }
        protected override double GD_AirTemperature() { return NewData.Raw.Data.ambientTemp; }
        protected override TimeSpan GD_AllTimeBest() { return TimeSpan.Zero; }
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.bestLapTime);
        }
        /// <summary>
        /// Pedal inputs are multiplied by 100, so a value of 0.5 reads as 50.
        /// </summary>
        protected override double GD_Brake() { return NewData.Raw.Data.unfilteredBrake * 100; }
        [NotAvailable]
        protected override double? GD_BrakeBias() { return null; }
        /// <summary>
        /// Brake temperatures are converted from Kelvin by subtracting 273, so 373 reads as 100.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].brakeTemp - 273; }
        protected override double GD_BrakeTemperatureFrontRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].brakeTemp - 273; }
        protected override double GD_BrakeTemperatureRearLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].brakeTemp - 273; }
        protected override double GD_BrakeTemperatureRearRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].brakeTemp - 273; }
        protected override double[] GD_CarCoordinates()
        {
            // The z axis is negated. GD_Opponents applies the same negation, so the player's
            // coordinates and the opponents' coordinates share one frame.
            return new double[] { NewData.Raw.Data.pos.x, NewData.Raw.Data.pos.y, -NewData.Raw.Data.pos.z };
        }

        protected override double GD_CarDamage1() { return 0; }
        protected override double GD_CarDamage2() { return 0; }
        protected override double GD_CarDamage3() { return 0; }
        protected override double GD_CarDamage4() { return 0; }
        protected override double GD_CarDamage5() { return 0; }

        protected override string GD_CarModel()
        {
            // Keeps the text before the first ':' of the vehicle name. A name without a colon is
            // returned whole.
            return getNameFromBytes(NewData.Raw.CurrentPlayer.vehicleName).Split(':').First();
        }

        protected override double GD_Clutch() { return NewData.Raw.Data.unfilteredClutch * 100; }
        protected override int GD_CompletedLaps() { return NewData.Raw.CurrentPlayer.totalLaps; }
        protected override TimeSpan GD_CurrentLapTime()
        {
            // Elapsed session time minus the lap start time. For example, currentET = 500.0 and
            // lapStartET = 455.2 give 44.8 s.
            return TimeSpanFromSeconds(NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET);
        }
        /// <summary>
        /// Sector 0 is the final sector and reads as 3. Other values are clamped to 1, so callers always see an index of 1 or more.
        /// </summary>
        protected override int GD_CurrentSectorIndex() { return NewData.Raw.CurrentPlayer.sector == 0 ? 3 : Math.Max(1, NewData.Raw.CurrentPlayer.sector); }
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }
        protected override int GD_DRSAvailable() { return (NewData.Raw.Data.drsState == 192) ? 1 : 0; }
        [NotAvailable]
        protected override int GD_DRSEnabled() { return (NewData.Raw.Data.drsActive > 0) ? 1 : 0; }
        protected override double GD_OilPressure() { return 0; }
        protected override double GD_OilTemperature() { return NewData.Raw.Data.engineOilTemp; }
        protected override double GD_WaterTemperature() { return NewData.Raw.Data.engineWaterTemp; }
        [NotAvailable] protected override double GD_EngineTorque() { return 0; }
        [NotAvailable] protected override int GD_Flag_Black() { return 0; }
        [NotAvailable] protected override int GD_Flag_Blue() { return 0; }
        [NotAvailable] protected override int GD_Flag_Checkered() { return 0; }
        [NotAvailable] protected override int GD_Flag_White() { return 0; }
        [NotAvailable] protected override int GD_Flag_Orange() { return 0; }
        /// <summary>
        /// Reports yellow if any entry of sectorFlag equals 1.
        /// </summary>
        protected override int GD_Flag_Yellow() { return NewData.Raw.Data.sectorFlag.Any(i => i == 1) ? 1 : 0; }
        protected override double GD_Fuel() { return NewData.Raw.Data.fuel; }
        protected override double GD_Throttle() { return NewData.Raw.Data.unfilteredThrottle * 100; }
        protected override string GD_Gear() { return GetGear(NewData.Raw.Data.gear); }
        protected override int GD_IsInPit() { return NewData.Raw.CurrentPlayer.inPits > 0 ? 1 : 0; }
        /// <summary>
        /// Uses the same inPits test as GD_IsInPit, so both getters always agree.
        /// </summary>
        protected override int GD_IsInPitLane() { return NewData.Raw.CurrentPlayer.inPits > 0 ? 1 : 0; }
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.lastLapTime, null);
        }
        [NotAvailable]
        protected override double GD_MaxFuel() { return 100; }
        /// <summary>
        /// An engineMaxRPM of 100 or less is reported as 0.
        /// </summary>
        protected override double GD_MaxRpm() { return NewData.Raw.Data.engineMaxRPM > 100 ? NewData.Raw.Data.engineMaxRPM : 0; }
        [NotAvailable]
        protected override double GD_MaxTurbo() { return 0; }

        protected override List<Opponent> GD_Opponents()
        {
            // Keeps vehicles whose control value is positive, plus the player's vehicle.
            return NewData.Raw.Data.vehicle.Where(i => i.control > 0 || i.isPlayer > 0).Select(i => new Opponent
            {
                Coordinates = new double[] { i.pos.x, i.pos.y, -i.pos.z },
                Name = getNameFromBytes(i.driverName),
                CarName = getNameFromBytes(i.vehicleName),
                CarClass = getNameFromBytes(i.vehicleClass),
                Position = i.place,
                IsPlayer = i.isPlayer > 0,
                BestLapTime = TimeSpanFromSeconds(i.bestLapTime, TimeSpan.Zero),
                IsCarInPit = i.inPits > 0,
                IsCarInPitLane = i.inPits > 0,
                LastLapTime = TimeSpanFromSeconds(i.lastLapTime, TimeSpan.Zero),
                CurrentLap = i.totalLaps + 1,
                TrackPositionPercent = i.lapDist / NewData.Raw.Data.lapDist,
                BestLapSector1 = i.bestSector1,
                BestLapSector2 = i.bestSector2 - Math.Max(0, i.bestSector1),
                BestLapSector3 = Math.Max(0, i.bestLapTime) - Math.Max(0, i.bestSector2),
                LastLapSector1 = i.lastSector1,
                LastLapSector2 = i.lastSector2 - Math.Max(0, i.lastSector1),
                LastLapSector3 = Math.Max(0, i.lastLapTime) - Math.Max(0, i.lastSector2),
                Speed = Math.Sqrt(i.localVel.x * i.localVel.x + i.localVel.y * i.localVel.y + i.localVel.z * i.localVel.z),
            }).ToList();
        }

        /// <summary>
        /// The pit limiter is reported whenever the car is in the pits, since it reuses GD_IsInPit.
        /// </summary>
        protected override int GD_PitLimiterOn() { return GD_IsInPit(); }
        protected override int GD_Position() { return NewData.Raw.CurrentPlayer.place; }

        protected override double GD_RoadTemperature() { return NewData.Raw.Data.trackTemp; }
        protected override double GD_Rpms() { return NewData.Raw.Data.engineRPM; }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            var totalLaps = GD_TotalLaps();

            // If endET is not positive, a lap-limited session (GD_TotalLaps > 0) gets endTime 0
            // and so reports zero time left. Otherwise endTime becomes 3630.
            var endTime = NewData.Raw.Data.endET;
            if (endTime <= 0)
                endTime = totalLaps > 0 ? 0 : 3630;

            var hasTime = endTime > 0;
            var currentTime = NewData.Raw.Data.currentET;

            // For example, endET = 1800 and currentET = 600 give 20 minutes left. When endTime is
            // 0, the result is TimeSpan.Zero.
            return TimeSpan.FromSeconds(hasTime ? endTime - currentTime : 0);
        }
        protected override string GD_SessionTypeName()
        {
            // Session numbers 0 to 13 are grouped into five names. Any other number gives an empty
            // string.
            switch (NewData.Raw.Data.session)
            {
                case 0: return "Test day";
                case 1: return "Practice";
                case 2: return "Practice";
                case 3: return "Practice";
                case 4: return "Practice";
                case 5: return "Qualify";
                case 6: return "Qualify";
                case 7: return "Qualify";
                case 8: return "Qualify";
                case 9: return "Warmup";
                case 10: return "Race";
                case 11: return "Race";
                case 12: return "Race";
                case 13: return "Race";
                default: return "";

            }
        }
        /// <summary>
        /// Speed is multiplied by 3.6, the factor from m/s to km/h, so 50 reads as 180.
        /// </summary>
        protected override double GD_SpeedKmh() { return NewData.Raw.Data.speed * 3.6; }
        [NotAvailable] protected override int GD_TCActive() { return 0; }
        [NotAvailable] protected override int GD_TCLevel() { return 0; }
        /// <summary>
        /// A maxLaps above 9999 is treated as no lap limit and returned as 0. GD_SessionTimeLeft
        /// relies on this to tell timed sessions from lap-limited ones.
        /// </summary>
        protected override int GD_TotalLaps() { return NewData.Raw.Data.maxLaps <= 9999 ? NewData.Raw.Data.maxLaps : 0; }
        protected override string GD_TrackConfig()
        {
            return null;
        }
        protected override string GD_TrackName() { return getNameFromBytes(NewData.Raw.Data.trackName); }
        protected override double GD_Turbo()
        {
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // The average of the three temperature slots, converted from Kelvin.
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].temperature.Average() - 273;
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].temperature.Average() - 273;
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].temperature.Average() - 273;
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].temperature.Average() - 273;
        }
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // On the left wheels slot 2 is inner and slot 0 is outer. The right wheels use the
            // opposite order (slot 0 inner, slot 2 outer). Keep this mirroring if the slots are
            // remapped.
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].temperature[2] - 273;
        }
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].temperature[1] - 273;
        }
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].temperature[0] - 273;
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].temperature[0] - 273;
        }
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].temperature[1] - 273;
        }
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].temperature[2] - 273;
        }
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].temperature[2] - 273;
        }
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].temperature[1] - 273;
        }
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].temperature[0] - 273;
        }
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].temperature[0] - 273;
        }
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].temperature[1] - 273;
        }
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].temperature[2] - 273;
        }
        protected override double GD_TyreDirtFrontLeft() { return 0; }
        protected override double GD_TyreDirtFrontRight() { return 0; }
        protected override double GD_TyreDirtRearLeft() { return 0; }
        protected override double GD_TyreDirtRearRight() { return 0; }
        /// <summary>
        /// Wear is multiplied by 100, so 0.9 reads as 90.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].wear * 100; }
        protected override double GD_TyreWearFrontRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].wear * 100; }
        protected override double GD_TyreWearRearLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].wear * 100; }
        protected override double GD_TyreWearRearRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].wear * 100; }

        /// <summary>
        /// 0.000145038 psi per pascal times 1000 gives psi per kPa. For example, 200 kPa reads as
        /// about 29.0 psi.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontLeft].pressure * 0.000145038 * 1000; }
        protected override double GD_TyrePressureFrontRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.FrontRight].pressure * 0.000145038 * 1000; }
        protected override double GD_TyrePressureRearLeft() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearLeft].pressure * 0.000145038 * 1000; }
        protected override double GD_TyrePressureRearRight() { return NewData.Raw.Data.wheel[(int)AMSWheel.RearRight].pressure * 0.000145038 * 1000; }

        protected override WrapAMS GetNewRawData()
        {
            // Depends on IsGameRunning having stored a non-null lastData first. CurrentPlayer is
            // the first vehicle with isPlayer set, or the default value if there is none.
            return new WrapAMS()
            {
                Data = lastData.Value,
                CurrentPlayer = lastData.Value.vehicle.FirstOrDefault(i => i.isPlayer > 0)
            };
        }
        protected override bool IsGamePaused()
        {
            // Treated as paused whenever inRealtime is not positive.
            return NewData.Raw.Data.inRealtime <= 0;
        }
        protected override bool IsGameRunning()
        {
            // Within two seconds of a failed read, the method returns false without touching the
            // memory. A successful read does not set lasttry, so reads continue on every call.
            if (lasttry.AddMilliseconds(2000) > DateTime.Now)
                return false;   // Don't spam AMS reads

            try
            {
                // If the `as` cast yields null, reading .data throws. The catch block below then
                // treats this the same as any other read failure.
                var rawData = datareader.ReadGameData(false) as AMSSharedMemoryReader.AMSStructWrapper;
                lastData = rawData.data;
            }
            catch
            {
                // Clearing lastData makes the method return false. Setting lasttry starts the
                // two-second pause.
                lastData = null;
                lasttry = DateTime.Now;
            }
            return lastData != null;
        }

        protected override void PreParseData()
        {
            if (data.OldData != null)
            {
                // Recomputes the current lap time the same way as GD_CurrentLapTime, before
                // parsing.
                var curLapTime = TimeSpanFromSeconds(NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET);
                // If the lap clock went backwards by less than one second, the previous value is
                // set just below the new one, so the drop is not read as a lap reset. For example,
                // an old value of 45.30 s and a new value of 45.10 s trigger this. An old value of
                // 92.0 s and a new value of 0.3 s (a real new lap) do not.
                if (data.OldData.CurrentLapTime > curLapTime)
                {
                    if (Math.Abs((curLapTime - data.OldData.CurrentLapTime).TotalSeconds) < 1)
                    {
                        data.OldData.CurrentLapTime = curLapTime - TimeSpan.FromMilliseconds(0.001);
                    }
                }
            }
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                WheelsRumble = true,
                YawPitchRoll = true,
                WheelsSlip = true,
                WheelsRPS = true,
                SuspensionVelocity = true,
            };
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var fd = new GameReaderCommon.Feedback.FeedbackData();
            // Wheel feedback is only filled when the game is running, the car is above 1 km/h and
            // a previous sample exists. Otherwise the arrays keep their defaults.
            fd.DefaultMaxSpeed = 150;

            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null)
            {
                for (var i = 0; i < 4; i++)
                {
                    // Slip is the distance of gripFract from 1, minus 0.25. For example, gripFract
                    // = 0.5 gives 0.25.
                    fd.WheelSlip[i] = Math.Abs(1 - NewData.Raw.Data.wheel[i].gripFract) - 0.25;
                    // Rotation is converted from radians to degrees (×57.29), then to turns
                    // (÷360), and negated. For example, -6.28 becomes about 1.0 per second.
                    fd.WheelRPS[i] = -NewData.Raw.Data.wheel[i].rotation * 57.29 / 360.0;
                    fd.WheelRumble[i] = ((double)NewData.Raw.Data.wheel[i].surfaceType).Between(2, 5) ? 1 : 0;
                    // The change in suspension deflection since the previous sample, divided by
                    // the time between the two packets.
                    fd.SuspensionVelocity[i] = (NewData.Raw.Data.wheel[i].suspensionDeflection - OldData.Raw.Data.wheel[i].suspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    fd.WheelInGrassOrGravel[i] = ((double)NewData.Raw.Data.wheel[i].surfaceType).In(new double[] { 2, 4 });
                }
            }

            return fd;
        }

        public override double GD_OrientationPitch()
        {
            var ori = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };
            // The three orientation rows are read as a matrix. Pitch is the angle of the Y row's z
            // component against the length of the X and Z rows' z components, converted from
            // radians by 57.296.
            return (float)Math.Atan2(-ori[1].z, Math.Sqrt(-ori[0].z * -ori[0].z + -ori[2].z * -ori[2].z)) * 57.296f;
        }

        public override double GD_OrientationRoll()
        {
            var ori = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };
            // Roll uses the x components in the same way as pitch uses the z components, and the
            // sign is inverted.
            return -(float)Math.Atan2(ori[1].x, Math.Sqrt(ori[0].x * ori[0].x + ori[2].x * ori[2].x)) * 57.296f;
        }

        public override double GD_OrientationYaw()
        {
            var ori = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };
            // Yaw is the angle of the X row's z component against the Z row's, negated and
            // converted to degrees.
            return -(float)Math.Atan2(ori[0].z, ori[2].z) * 57.296f;
        }
    }

    [Serializable()]
    public class GameDataReadException : System.Exception
    {
        /// <summary>
        /// The cause is held in this field, not as InnerException.
        /// </summary>
        public System.Exception cause;
        public string message;

        /// <summary>
        /// base() is called without arguments, so Exception.Message keeps its default text. Read
        /// the message field to get the text passed here.
        /// </summary>
        public GameDataReadException(string message, System.Exception cause) : base()
        {
            this.message = message;
            this.cause = cause;
        }

        public GameDataReadException(string message) : base()
        {
            this.message = message;
        }
    }

    /// <summary>
    /// Carries no message or data. Only its type tells callers what went wrong.
    /// </summary>
    public class GameDataCorruptionException : System.Exception
    {
        public GameDataCorruptionException() : base()
        {
        }
    }
}
