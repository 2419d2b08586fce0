/*
 * Turns the racing game's shared-memory telemetry into the values the generic game manager asks
 * for, one override per value. The constructor starts the reader, GetNewRawData pulls its latest
 * sample, and most GD_ methods read that sample through NewData.Raw, rescaling units as they go:
 * fractions to percent, rps to rpm, m/s to km/h, radians to degrees. Start loads car and class
 * metadata, from the install folder when it can and from an embedded copy otherwise. GD_Opponents
 * joins each driver row with that metadata. Exit stops the reader.
 */
namespace R3EReader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using R3E = global::R3E;
    using R3EReader = global::R3EReader;
    using global::RREReader.QuickType;
    using GameReaderCommon;
    using GameReaderCommon.Feedback;

    public class RREManager : GameManagerBase<R3E.Data.Shared, R3EReader.RREReader>
    {
        [NotAvailable]
        protected override double GD_Handbrake() => 0;
        protected override int GD_MaxGears() => NewData.Raw.NumGears;
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;
        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;
        [NotAvailable]
        protected override double GD_ERSMax() => 0;
        [NotAvailable]
        protected override double GD_ERSStored() => 0;
        [NotAvailable]
        protected override int? GD_EngineMap() => null;


        /// <summary>
        /// Set once in Start and never cleared. GD_Opponents dereferences it directly, so Start
        /// must run before opponents are read or the lookup throws.
        /// </summary>
        public R3EInfos R3EInfos { get; private set; }

        /// <summary>
        /// The reader starts here rather than in Start, so samples can flow before Start runs. Exit
        /// is the only place that stops it.
        /// </summary>
        public RREManager()
        {
            datareader = new RREReader();
            datareader.Start();
        }

        public override void Start()
        {
            try
            {
                if (DetectedInstallPath != null)
                {
                    // The path is relative to the detected install folder. Any failure, such as
                    // missing folders, unreadable files or bad JSON, is swallowed by the catch,
                    // which leaves R3EInfos null for the fallback below.
                    var manifest = Path.Combine(DetectedInstallPath, @"Game\GameData\General\r3e-data.json");
                    if (File.Exists(manifest))
                    {
                        R3EInfos = R3EInfos.FromJson(File.ReadAllText(manifest));
                    }
                }
            }
            catch
            {
                //we read the file at our own risk.
            }
            // The embedded copy is used when no install path is known, the file is absent or
            // parsing failed. This keeps R3EInfos non-null before base.Start runs.
            if (R3EInfos == null)
            {
                R3EInfos = R3EInfos.FromJson(global::RREReader.ResR3EData.data);
            }
            base.Start();
        }

        /// <summary>
        /// Always false. Menu state is handled through IsGameInRace, which reads GameInMenus.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.LayoutLength;
        }

        /// <summary>
        /// Maps the raw gear number to text. 0 gives "N", -1 gives "R" and anything else prints as
        /// is, so 3 gives "3" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";

            if (gear == -1)
                return "R";

            return gear.ToString();
        }


        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = true,
                WheelsSpeed = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                YawPitchRoll = true,
                Coordinates = true,
                AngularVelocity = true,
                SuspensionVelocityCalibrationRate = 99,
            };

        /// <summary>
        /// Feedback is filled only while the game runs, the car moves faster than 1 km/h and a
        /// previous sample exists. Otherwise the result carries only DefaultMaxSpeed = 150 and
        /// every channel keeps its default.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var doFeedback = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var feedbackData = new FeedbackData() { DefaultMaxSpeed = 150 };
            if (doFeedback)
            {
                feedbackData.AngularVelocityX = NewData.Raw.Player.LocalAngularVelocity.X;
                // Y and Z are swapped on purpose, so the feedback Y takes the game's Z axis and
                // the other way round.
                feedbackData.AngularVelocityY = NewData.Raw.Player.LocalAngularVelocity.Z;
                feedbackData.AngularVelocityZ = NewData.Raw.Player.LocalAngularVelocity.Y;
                // Slip is derived from grip as (1 - grip) * 2. Grip 1 gives 0, grip 0.75 gives 0.5
                // and grip 0.5 gives 1.
                feedbackData.FrontLeftWheelSlip = (1 - NewData.Raw.TireGrip.FrontLeft) * 2;
                feedbackData.FrontRightWheelSlip = (1 - NewData.Raw.TireGrip.FrontRight) * 2;
                feedbackData.RearLeftWheelSlip = (1 - NewData.Raw.TireGrip.RearLeft) * 2;
                feedbackData.RearRightWheelSlip = (1 - NewData.Raw.TireGrip.RearRight) * 2;

                // The wheel rates are negated, which flips the game's sign convention for forward
                // rotation.
                feedbackData.FrontLeftWheelRPS = -NewData.Raw.TireRps.FrontLeft;
                feedbackData.FrontRightWheelRPS = -NewData.Raw.TireRps.FrontRight;
                feedbackData.RearLeftWheelRPS = -NewData.Raw.TireRps.RearLeft;
                feedbackData.RearRightWheelRPS = -NewData.Raw.TireRps.RearRight;

                // Suspension velocities are scaled by 10 before they are handed to feedback.
                feedbackData.FrontLeftSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.FrontLeft * 10;
                feedbackData.FrontRightSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.FrontRight * 10;
                feedbackData.RearLeftSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.RearLeft * 10;
                feedbackData.RearRightSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.RearRight * 10;
            }
            return feedbackData;
        }

        /// <summary>
        /// Only stops the reader. The base Exit is not called.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
        }

        public override R3E.Data.Shared GetDataSample()
        {
            // A fresh struct is boxed so the helper can fill it through its ref object parameter.
            // The cast below unboxes the filled result.
            object r = new R3E.Data.Shared();
            SharedMemoryHelper.FillSharedMemory(ref r);
            return (R3E.Data.Shared)r;
        }

        public override bool IsGameInRace()
        {
            // Only a GameInMenus of 0 counts as in race; the game sets it positive in the menus.
            return NewData.Raw.GameInMenus == 0;
        }

        [NotAvailable]
        protected override int GD_ABSActive() => 0;
        [NotAvailable]
        protected override int GD_ABSLevel() => 0;
        [NotAvailable]
        protected override double GD_AirTemperature() => 0;
        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest() => TimeSpan.Zero;

        protected override TimeSpan GD_BestLapTime() => TimeSpanFromSeconds(NewData.Raw.LapTimeBestSelf, TimeSpan.Zero);

        /// <summary>
        /// The raw pedal value is scaled by 100, so 0.35 reads as 35.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.Brake * 100;

        /// <summary>
        /// Reports the complement of the raw bias, so a raw 0.44 becomes 56.
        /// </summary>
        protected override double? GD_BrakeBias() => (1 - NewData.Raw.BrakeBias) * 100;

        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.BrakeTemp.FrontLeft.CurrentTemp;
        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.BrakeTemp.FrontRight.CurrentTemp;
        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.BrakeTemp.RearLeft.CurrentTemp;
        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.BrakeTemp.RearRight.CurrentTemp;
        /// <summary>
        /// Z is negated to flip that axis. The opponent coordinates in GD_Opponents use the same
        /// flip, so player and opponents share one frame.
        /// </summary>
        protected override double[] GD_CarCoordinates() => new[] { NewData.Raw.Player.Position.X, NewData.Raw.Player.Position.Y, -NewData.Raw.Player.Position.Z };
        protected override double GD_CarDamage1() => NewData.Raw.CarDamage.Aerodynamics;
        protected override double GD_CarDamage2() => NewData.Raw.CarDamage.Engine;
        protected override double GD_CarDamage3() => NewData.Raw.CarDamage.Transmission;
        [NotAvailable]
        protected override double GD_CarDamage4() => 0;
        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        /// <summary>
        /// The raw name is a fixed-size byte buffer and GetName trims it at the first NUL.
        /// </summary>
        protected override string GD_CarModel() => GetName(data.GameNewData.Raw.VehicleInfo.Name);

        /// <summary>
        /// Joins the numeric model id and the decoded name with a comma. Id 42 with name "X" gives
        /// "42,X".
        /// </summary>
        protected override string GD_CarId() => data.GameNewData.Raw.VehicleInfo.ModelId.ToString() + "," + GD_CarModel();

        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;

        protected override int GD_CompletedLaps() => NewData.Raw.CompletedLaps;

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(NewData.Raw.LapTimeCurrentSelf, TimeSpan.Zero);

        protected override int GD_CurrentSectorIndex()
        {
            // Sector 0 is mapped to 3, which keeps the index within 1 to 3. Sector1Time is null
            // while it is 1 or less, Sector2Time while it is 2 or less.
            return NewData.Raw.TrackSector == 0 ? 3 : NewData.Raw.TrackSector;
        }
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => NewData.Raw.TimeDeltaBestSelf < -999 ? 0 : NewData.Raw.TimeDeltaBestSelf;

        /// <summary>
        /// Any positive raw value counts as 1, and zero or negative counts as 0. DRSEnabled,
        /// PitLimiterOn and the pit getters follow the same rule.
        /// </summary>
        protected override int GD_DRSAvailable() => NewData.Raw.Drs.Available <= 0 ? 0 : 1;

        protected override int GD_DRSEnabled() => NewData.Raw.Drs.Engaged <= 0 ? 0 : 1;

        /// <summary>
        /// Scaled by 0.145038, so a raw 400 reads about 58.0.
        /// </summary>
        protected override double GD_OilPressure() => NewData.Raw.EngineOilPressure * 0.145038;
        protected override double GD_OilTemperature() => NewData.Raw.EngineOilTemp;
        protected override double GD_WaterTemperature() => NewData.Raw.EngineWaterTemp;
        [NotAvailable]
        protected override double GD_EngineTorque() => 0;
        /// <summary>
        /// Only an exact 1 raises a flag. Any other value, such as 2 or -1, gives 0.
        /// </summary>
        protected override int GD_Flag_Black() => NewData.Raw.Flags.Black != 1 ? 0 : 1;
        protected override int GD_Flag_Blue() => NewData.Raw.Flags.Blue != 1 ? 0 : 1;
        protected override int GD_Flag_Green() => NewData.Raw.Flags.Green != 1 ? 0 : 1;
        protected override int GD_Flag_Checkered() => NewData.Raw.Flags.Checkered != 1 ? 0 : 1;
        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        protected override int GD_Flag_White() => NewData.Raw.Flags.White != 1 ? 0 : 1;

        protected override int GD_Flag_Yellow() => NewData.Raw.Flags.Yellow != 1 ? 0 : 1;

        protected override double GD_Fuel() => NewData.Raw.FuelLeft;

        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        protected override string GD_Gear() => GetGear(NewData.Raw.Gear);

        protected override int GD_IsInPit() => NewData.Raw.InPitlane <= 0 ? 0 : 1;

        /// <summary>
        /// Same source and rule as GD_IsInPit, so the two always agree.
        /// </summary>
        protected override int GD_IsInPitLane() => NewData.Raw.InPitlane <= 0 ? 0 : 1;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromSeconds(NewData.Raw.LapTimePreviousSelf, TimeSpan.Zero);

        /// <summary>
        /// Relies on GD_CurrentSectorIndex mapping raw sector 0 to 3. Sector 1's time appears from
        /// index 2 on, and Sector 2's time appears only at index 3.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time() => GD_CurrentSectorIndex() <= 1 ? null : (TimeSpan?)TimeSpanFromSeconds(NewData.Raw.SectorTimesCurrentSelf.Sector1, TimeSpan.Zero);

        protected override TimeSpan? GD_Sector2Time()=> GD_CurrentSectorIndex() <= 2 ? null : (TimeSpan?)TimeSpanFromSeconds(NewData.Raw.SectorTimesCurrentSelf.Sector2, TimeSpan.Zero);


        protected override double GD_MaxFuel() => NewData.Raw.FuelCapacity;

        protected override double GD_MaxRpm() => R3E.Utilities.RpsToRpm(NewData.Raw.MaxEngineRps);

        /// <summary>
        /// Uses the upshift rate, not the engine maximum used by GD_MaxRpm.
        /// </summary>
        protected override double GD_Redline() => R3E.Utilities.RpsToRpm(NewData.Raw.UpshiftRps);

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        /// <summary>
        /// Decodes the whole buffer as UTF-8 and keeps the text before the first NUL. Bytes for
        /// "Spa" followed by zeros give "Spa", an empty array gives "" and a null array gives null.
        /// </summary>
        public string GetName(byte[] data)
        {
            if (data == null)
                return null;
            return (System.Text.Encoding.UTF8.GetString(data) ?? "").Split('\0')[0];
        }

        /// <summary>
        /// Only the first NumCars rows are used. Rows that share a Place collapse to the first one,
        /// and the rest are sorted by ascending Place. The Select runs in that order during ToList,
        /// which is what makes the running totalGap correct.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            double totalGap = 0;

            return NewData.Raw.DriverData
                    .Take(NewData.Raw.NumCars)
                    .GroupBy(i => i.Place)
                    .Select(i => i.First())
                    .OrderBy(i => i.Place)
                    .Select(i =>
                        {
                            Class CarClass = null;
                            // Metadata is keyed by the id as a string. A missing id leaves the
                            // entry null, so CarClass or CarName becomes null instead of throwing.
                            R3EInfos.Classes.TryGetValue(i.DriverInfo.ClassId.ToString(), out CarClass);
                            PurpleCar CarInfo = null;
                            R3EInfos.Cars.TryGetValue(i.DriverInfo.ModelId.ToString(), out CarInfo);
                            // The gap to the leader is the running sum of clamped gaps to the car
                            // ahead. Deltas 0, 1.2 and 0.8 give 0, 1.2 and 2.0, and a negative
                            // delta adds nothing.
                            totalGap += Math.Max(0, i.TimeDeltaFront);
                            // The raw sector times are cumulative, so the lap times use Sector3
                            // and each split subtracts the previous value after clamping at 0.
                            // Cumulative 30, 65 and 100 give splits of 30, 35 and 35.
                            // TrackPositionPercent is a fraction of the layout, so 1500 of 5000
                            // gives 0.3.
                            return new Opponent()
                            {
                                IsPlayer = i.DriverInfo.SlotId == NewData.Raw.VehicleInfo.SlotId,
                                Coordinates = new[] { i.Position.X, i.Position.Y, -i.Position.Z },
                                Position = i.Place,
                                CarClass = CarClass?.Name,
                                Name = GetName(i.DriverInfo.Name),
                                BestLapTime = TimeSpanFromSeconds(i.SectorTimeBestSelf.Sector3),
                                LastLapTime = TimeSpanFromSeconds(i.SectorTimePreviousSelf.Sector3),
                                IsCarInPit = i.InPitlane > 0,
                                IsCarInPitLane = i.InPitlane > 0,
                                CurrentLap = i.CompletedLaps + 1,
                                TrackPositionPercent = i.LapDistance / NewData.Raw.LayoutLength,
                                GaptoLeader = totalGap,
                                CarName = CarInfo?.Name,
                                Speed = i.CarSpeed,
                                BestLapSector1 = Math.Max(0, i.SectorTimeBestSelf.Sector1),
                                BestLapSector2 = Math.Max(0, i.SectorTimeBestSelf.Sector2) - Math.Max(0, i.SectorTimeBestSelf.Sector1),
                                BestLapSector3 = Math.Max(0, i.SectorTimeBestSelf.Sector3) - Math.Max(0, i.SectorTimeBestSelf.Sector2),

                                LastLapSector1 = Math.Max(0, i.SectorTimePreviousSelf.Sector1),
                                LastLapSector2 = Math.Max(0, i.SectorTimePreviousSelf.Sector2) - Math.Max(0, i.SectorTimePreviousSelf.Sector1),
                                LastLapSector3 = Math.Max(0, i.SectorTimePreviousSelf.Sector3) - Math.Max(0, i.SectorTimePreviousSelf.Sector2),
                            };
                        })
                    .ToList();
        }

        protected override int GD_PitLimiterOn() => NewData.Raw.PitLimiter <= 0 ? 0 : 1;

        protected override int GD_Position() => NewData.Raw.Position;

        [NotAvailable]
        protected override double GD_RoadTemperature() => 0;

        protected override double GD_Rpms() => R3E.Utilities.RpsToRpm(NewData.Raw.EngineRps);

        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromSeconds(NewData.Raw.SessionTimeRemaining, TimeSpan.Zero);

        /// <summary>
        /// Casts the raw value to the session enum and prints its name. A value with no enum member
        /// prints as its number.
        /// </summary>
        protected override string GD_SessionTypeName() => ((R3E.Constant.Session)NewData.Raw.SessionType).ToString();

        protected override double GD_SpeedKmh() => R3E.Utilities.MpsToKph(data.GameNewData.Raw.CarSpeed);

        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.CustomLine;

        /// <summary>
        /// With no previous sample the lap counts as valid. While StartLights is between 0 and 5
        /// the invalidation state is reset and the lap stays valid. Any other value, such as 6 or
        /// -1, defers to CurrentLapValid being positive.
        /// </summary>
        protected override bool GD_IsLapValid()
        {
            if (data.GameOldData == null)
                return true;
            // at race start, hold off new lap trigger. 
            if (data.GameNewData.Raw.StartLights >= 0 && data.GameNewData.Raw.StartLights < 6)
            {
                ResetLapInvalidatedStatus();
                return true;
            }
            else
                return data.GameNewData.Raw.CurrentLapValid > 0;
        }

        [NotAvailable]
        protected override int GD_TCActive() => 0;
        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override int GD_TotalLaps() => NewData.Raw.NumberOfLaps;

        protected override string GD_TrackConfig() => GetName(data.GameNewData.Raw.LayoutName);

        protected override string GD_TrackName() => GetName(data.GameNewData.Raw.TrackName);

        [NotAvailable]
        protected override double GD_Turbo() => NewData.Raw.TurboPressure;

        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Center;
        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.TireTemp.FrontRight.CurrentTemp.Center;
        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.TireTemp.RearLeft.CurrentTemp.Center;
        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.TireTemp.RearRight.CurrentTemp.Center;
        /// <summary>
        /// Uses the same 0.145038 factor as oil pressure, written as 0.000145038 * 1000, so a raw
        /// 200 reads about 29.0.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.TirePressure.FrontLeft * 0.000145038 * 1000;
        protected override double GD_TyrePressureFrontRight() => NewData.Raw.TirePressure.FrontRight * 0.000145038 * 1000;
        protected override double GD_TyrePressureRearLeft() => NewData.Raw.TirePressure.RearLeft * 0.000145038 * 1000;
        protected override double GD_TyrePressureRearRight() => NewData.Raw.TirePressure.RearRight * 0.000145038 * 1000;
        /// <summary>
        /// Inner and outer are mirrored by side. Left tyres take Right as inner and Left as outer,
        /// right tyres the reverse. Middle matches the plain getters above.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Right;
        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Center;
        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Left;
        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.TireTemp.FrontRight.CurrentTemp.Left;
        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.TireTemp.FrontRight.CurrentTemp.Center;
        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.TireTemp.FrontRight.CurrentTemp.Right;
        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.TireTemp.RearLeft.CurrentTemp.Right;
        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.TireTemp.RearLeft.CurrentTemp.Center;
        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.TireTemp.RearLeft.CurrentTemp.Left;
        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.TireTemp.RearRight.CurrentTemp.Left;
        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.TireTemp.RearRight.CurrentTemp.Center;
        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.TireTemp.RearRight.CurrentTemp.Right;

        /// <summary>
        /// Dirt and wear are scaled by 100, so a raw 0.12 reads as 12.
        /// </summary>
        protected override double GD_TyreDirtFrontLeft() => NewData.Raw.TireDirt.FrontLeft * 100;
        protected override double GD_TyreDirtFrontRight() => NewData.Raw.TireDirt.FrontRight * 100;
        protected override double GD_TyreDirtRearLeft() => NewData.Raw.TireDirt.RearLeft * 100;
        protected override double GD_TyreDirtRearRight() => NewData.Raw.TireDirt.RearRight * 100;

        protected override double GD_TyreWearFrontLeft() => NewData.Raw.TireWear.FrontLeft * 100;
        protected override double GD_TyreWearFrontRight() => NewData.Raw.TireWear.FrontRight * 100;
        protected override double GD_TyreWearRearLeft() => NewData.Raw.TireWear.RearLeft * 100;
        protected override double GD_TyreWearRearRight() => NewData.Raw.TireWear.RearRight * 100;

        /// <summary>
        /// Returns whatever sample the reader started in the constructor currently holds.
        /// </summary>
        protected override R3E.Data.Shared GetNewRawData() => datareader.Data();

        protected override bool IsGamePaused() => NewData.Raw.GamePaused > 0;

        /// <summary>
        /// Both conditions are required, so a live process with a stopped reader counts as not
        /// running.
        /// </summary>
        protected override bool IsGameRunning() => GetGameProcess() != null && datareader.IsRunning;

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Pitch and roll only convert radians to degrees, with no sign change.
        /// </summary>
        public override double GD_OrientationPitch() => GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Pitch);

        public override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Roll);

        /// <summary>
        /// Yaw is negated, shifted by 180 and wrapped by 360. 0° gives 180, 90° gives 90, -90°
        /// gives 270 and 180° gives 0. C# % keeps the dividend's sign, so a raw 200° gives -20.
        /// </summary>
        public override double GD_OrientationYaw() => (-GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Yaw) + 180) % 360;
    }
}
