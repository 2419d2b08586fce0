/*
 * Turns the game's shared-memory telemetry into the game-neutral values exposed through the base
 * manager's GD_ accessors. A reader started in the constructor supplies each raw frame to
 * GetNewRawData. That method attaches cached car and track descriptions and derives
 * traction-control and ABS preset indices from the car's lookup tables. The accessors then read
 * the prepared frame through NewData or data.GameNewData. The currentCar and currentTrack caches
 * are cleared when the status is off, when the game is no longer detected, or when the watched
 * game process exits. PreParseData carries sector splits across frames, and race positions are
 * shifted whenever the real-time leaderboard reports zero-based positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using AcTools.AcdFile;
using IniParser;
using IniParser.Model;

using ACSharedMemory.MMFModels;
using ACSharedMemory.Models.Car;
using ACSharedMemory.Models.Track;
using ACSharedMemory.Reader;

using SimHub;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using Newtonsoft.Json;

using WoteverCommon;
using MMF = ACSharedMemory.MMFModels;
using System.Diagnostics;

namespace ACSharedMemory
{
    /// <summary>
    /// Install lookup goes through ACInstallManager, and the class binds ACRawData frames produced
    /// by ACReader to the base manager.
    /// </summary>
    [GameInstallManager(typeof(ACInstallManager))]
    public class ACManager : GameManagerBase<ACRawData, ACReader>
    {
        /// <summary>
        /// Cached car description, rebuilt only when the car model reported in static info changes,
        /// so car files are not reread on every frame.
        /// </summary>
        CarDesc currentCar = null;
        /// <summary>
        /// Cached track description, rebuilt only when the reported track code or track
        /// configuration changes.
        /// </summary>
        TrackDesc currentTrack = null;

        [NotAvailable]
        protected override double GD_Handbrake() => 0;
        protected override int GD_MaxGears() => 0;
        /// <summary>
        /// The reader is started here, before the game is detected, and is stopped again only by
        /// Exit.
        /// </summary>
        public ACManager() : base()
        {
            datareader = new ACReader(true);
            datareader.Start();
        }

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

        /// <summary>
        /// Menu state is not distinguished; IsGameInRace and IsGamePaused work from Graphics.Status
        /// instead.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        /// <summary>
        /// Chooses between the real-time leaderboard and the session leaderboard in GD_Opponents
        /// and GD_Position.
        /// </summary>
        bool IsRace => NewData.Raw.Graphics.Session == AC_SESSION_TYPE.AC_RACE;

        /// <summary>
        /// The raw gear is offset by one, so after the decrement 0 means neutral and -1 means
        /// reverse. For example, raw 0 gives "R", raw 1 gives "N" and raw 4 gives "3".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear--;
            switch (gear)
            {
                case 0: return "N";
                case -1: return "R";
                default: return gear.ToString();
            }
        }

        protected override double GD_TrackLength() => NewData.Raw.StaticInfo.TrackSPlineLength;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        /// <summary>
        /// Decodes a fixed-size byte buffer as UTF-8. TrimEnd drops trailing nulls and Trim drops
        /// surrounding whitespace, but Trim keeps '\0' because it is not whitespace. The cut at the
        /// first remaining null then discards anything left after a terminator. For example,
        /// "Bob\0xyz\0\0" becomes "Bob\0xyz", then "Bob".
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            string strName = Encoding.UTF8.GetString(name).TrimEnd('\0').Trim();
            int index = strName.IndexOf('\0');
            if (index >= 0)
                strName = strName.Substring(0, index);
            return strName;
        }

        /// <summary>
        /// Stops the reader that the constructor started.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// GamePath is only set by CheckGameRunning, so null is returned until the game has been
        /// detected.
        /// </summary>
        public override GameCar GetCar(string carCode)
        {
            if (data.GamePath != null)
            {
                var car = CarDesc.FromModel(data.GamePath, carCode);
                return new GameCar { Name = car.CarInfo.name, Picture = car.GetCarPreview() };
            }
            return null;
        }

        /// <summary>
        /// Array lengths match the indices the accessors read: four per-wheel slots in front-left,
        /// front-right, rear-left, rear-right order, five damage slots for GD_CarDamage1 to 5, and
        /// three coordinates.
        /// </summary>
        public override ACRawData GetDataSample() => new ACRawData
        {
            Car = new CarDesc
            {
                CarInfo = new CarInfo(),
            },
            Graphics = new Graphics { CarCoordinates = new float[3] },
            Physics = new Physics
            {
                Velocity = new float[3],
                AccG = new float[3],
                WheelSlip = new float[4],
                WheelLoad = new float[4],
                WheelsPressure = new float[4],
                WheelAngularSpeed = new float[4],
                TyreWear = new float[4],
                TyreDirtyLevel = new float[4],
                TyreCoreTemperature = new float[4],
                CamberRad = new float[4],
                SuspensionTravel = new float[4],
                CarDamage = new float[5],
                RideHeight = new float[2],
                TyreTempI = new float[4],
                TyreTempM = new float[4],
                TyreTempO = new float[4],
                TyreContactPoint = new Coordinates[4],
                TyreContactNormal = new Coordinates[4],
                TyreContactHeading = new Coordinates[4]
            },
            StaticInfo = default(StaticInfo),
            Track = new TrackDesc
            {
                TrackInfo = new TrackInfo(),
                MapSettings = new MapSettings()
            },
            Extensions = new Extensions()
        };

        /// <summary>
        /// Builds a description for every track folder on each call, then picks the first whose
        /// TrackCode matches. Null is returned when the game path is unknown or no track matches.
        /// </summary>
        public override GameTrack GetTrack(string trackCode)
        {
            List<TrackDesc> tracks = new List<TrackDesc>();

            if (data.GamePath != null)
            {
                foreach (var path in Directory.GetDirectories(Path.Combine(data.GamePath, "content", "tracks")))
                {
                    // Each subfolder of a track's ui folder is treated as one layout; a track with
                    // no ui subfolders gets a single entry with a null configuration.
                    if (Directory.Exists(Path.Combine(path, "ui")) && Directory.GetDirectories(Path.Combine(path, "ui")).Length > 0)
                    {
                        foreach (var config in Directory.GetDirectories(Path.Combine(path, "ui")))
                        {
                            // A folder that fails to load is skipped so that the rest of the scan
                            // still completes.
                            try
                            {
                                tracks.Add(new TrackDesc(data.GamePath, Path.GetFileName(path), Path.GetFileName(config)));
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        try
                        {
                            tracks.Add(new TrackDesc(data.GamePath, Path.GetFileName(path), null));
                        }
                        catch { }
                    }
                }

                // The comparison is case-insensitive, and among duplicates the first one in scan
                // order wins.
                var track = tracks.FirstOrDefault(i => String.Equals(i.TrackCode, trackCode, StringComparison.OrdinalIgnoreCase));

                if (track != null)
                {
                    return new GameTrack
                    {
                        Name = track.TrackInfo.name,
                        Track = track.Track,
                        TrackCode = track.TrackCode,
                        TrackConfig = track.TrackConfig,
                        Picture = track.getTrackPreview()
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// A paused session still counts as being in a race; every other status does not.
        /// </summary>
        public override bool IsGameInRace() =>
            NewData.Raw.Graphics.Status == AC_STATUS.AC_LIVE ||
            NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE;

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        /// <summary>
        /// Prefers the preset index computed in GetNewRawData. When no preset is available, the raw
        /// ABS value is multiplied by 100 and truncated, so 0.35 gives 35.
        /// </summary>
        protected override int GD_ABSLevel() => data.GameNewData.Raw.Extensions?.ABSPreset ?? (int) (NewData.Raw.Physics.Abs * 100);

        protected override double GD_AirTemperature() => NewData.Raw.Physics.AirTemp;

        protected override TimeSpan GD_AllTimeBest() => TimeSpan.Zero;

        protected override TimeSpan GD_BestLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iBestTime);

        /// <summary>
        /// Pedal inputs are multiplied by 100, so a raw 0.5 reads as 50.
        /// </summary>
        protected override double GD_Brake() => data.GameNewData.Raw.Physics.Brake * 100;

        protected override double? GD_BrakeBias() => NewData.Raw.Physics.BrakeBias * 100;

        /// <summary>
        /// Brake temperature slots are read in front-left, front-right, rear-left, rear-right
        /// order.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.Physics.BrakeTemp[0];
        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.Physics.BrakeTemp[1];
        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.Physics.BrakeTemp[2];
        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.Physics.BrakeTemp[3];

        protected override double[] GD_CarCoordinates() => data.GameNewData.Raw.Graphics.CarCoordinates.Select(i => (double)i).ToArray();

        protected override double GD_CarDamage1() => data.GameNewData.Raw.Physics.CarDamage[0];
        protected override double GD_CarDamage2() => data.GameNewData.Raw.Physics.CarDamage[1];
        protected override double GD_CarDamage3() => data.GameNewData.Raw.Physics.CarDamage[2];
        protected override double GD_CarDamage4() => data.GameNewData.Raw.Physics.CarDamage[3];
        protected override double GD_CarDamage5() => data.GameNewData.Raw.Physics.CarDamage[4];

        /// <summary>
        /// Falls back to the static-info model name when no car description is attached, for
        /// example before the first live frame.
        /// </summary>
        protected override string GD_CarModel() => NewData.Raw.Car == null ? data.GameNewData.Raw.StaticInfo.CarModel : NewData.Raw.Car.Model;

        /// <summary>
        /// The raw clutch value is inverted, so a raw 1 gives 0 and a raw 0.25 gives 75.
        /// </summary>
        protected override double GD_Clutch() => 100f - NewData.Raw.Physics.Clutch * 100;

        protected override int GD_CompletedLaps() => data.GameNewData.Raw.Graphics.CompletedLaps;

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iCurrentTime);

        /// <summary>
        /// Converts the zero-based sector index to a one-based one; PreParseData relies on the
        /// values 1 to 3.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => NewData.Raw.Graphics.CurrentSectorIndex + 1;
        /// <summary>
        /// Pitch and yaw are negated both before and after conversion, while roll is negated only
        /// before it.
        /// </summary>
        public override double GD_OrientationPitch() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Pitch);

        public override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Roll);

        public override double GD_OrientationYaw() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Heading);

        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        protected override int GD_DRSAvailable() => NewData.Raw.Physics.DrsAvailable;

        /// <summary>
        /// The raw DRS value is truncated to an int.
        /// </summary>
        protected override int GD_DRSEnabled() => (int)NewData.Raw.Physics.Drs;

        [NotAvailable]
        protected override double GD_OilPressure() => 0.0;

        [NotAvailable]
        protected override double GD_OilTemperature() => 0.0;

        [NotAvailable]
        protected override double GD_WaterTemperature() => 0.0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0.0;

        /// <summary>
        /// Flags holds a single value, so each flag accessor returns 1 only when Flags equals its
        /// own constant.
        /// </summary>
        protected override int GD_Flag_Black() => NewData.Raw.Graphics.Flags == AC_FLAGS.AC_BLACK_FLAG ? 1 : 0;

        protected override int GD_Flag_Blue() => NewData.Raw.Graphics.Flags == AC_FLAGS.AC_BLUE_FLAG ? 1 : 0;

        protected override int GD_Flag_Checkered() => NewData.Raw.Graphics.Flags == AC_FLAGS.AC_CHECKERED_FLAG ? 1 : 0;

        protected override int GD_Flag_White() => NewData.Raw.Graphics.Flags == AC_FLAGS.AC_WHITE_FLAG ? 1 : 0;

        protected override int GD_Flag_Yellow() => NewData.Raw.Graphics.Flags == AC_FLAGS.AC_YELLOW_FLAG ? 1 : 0;

        [NotAvailable]
        protected override int GD_Flag_Green() => 0;

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        protected override double GD_Fuel() => data.GameNewData.Raw.Physics.Fuel;

        protected override double GD_Throttle() => data.GameNewData.Raw.Physics.Gas * 100.0;

        protected override string GD_Gear() => GetGear(NewData.Raw.Physics.Gear);

        /// <summary>
        /// Any positive raw value maps to 1.
        /// </summary>
        protected override int GD_IsInPit() => data.GameNewData.Raw.Graphics.IsInPit > 0 ? 1 : 0;

        protected override int GD_IsInPitLane() =>data.GameNewData.Raw.Graphics.isInPitLane > 0 ? 1 : 0;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iLastTime);

        /// <summary>
        /// Sector1 and Sector2 are filled by PreParseData and cleared at the start of each lap;
        /// null means not yet known or a non-positive reading.
        /// </summary>
        TimeSpan? Sector1;
        TimeSpan? Sector2;

        /// <summary>
        /// This is not an override and is used only by PreParseData.
        /// </summary>
        protected TimeSpan GD_LastSectorTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.LastSectorTime);

        protected override TimeSpan? GD_Sector1Time() => Sector1;

        /// <summary>
        /// Returns the sum of both stored splits, so 30 s and 32 s give 62 s; if either split is
        /// null, the lifted addition yields null.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time() => Sector2 + Sector1;

        protected override double GD_MaxFuel() => data.GameNewData.Raw.StaticInfo.MaxFuel;

        protected override double GD_MaxRpm() => data.GameNewData.Raw.StaticInfo.MaxRpm;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0.0;

        /// <summary>
        /// Only the first numVehicles slots are considered, and disconnected cars are dropped. In a
        /// race the position comes from the real-time leaderboard plus the zero-based offset;
        /// otherwise it comes from the session leaderboard. IsPlayer compares names, so every
        /// connected car with the player's name is flagged. CurrentLap adds one to the completed
        /// lap count, and per-sector times are left null.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            if (NewData.Raw.Opponents.vehicle != null)
            {
                // The offset is computed once per call and applied to every opponent.
                var realTimeOffset = this.realTimeOffset(NewData.Raw.Opponents.vehicle, NewData.Raw.Opponents.numVehicles);

                return NewData.Raw.Opponents.vehicle.
                    Take(NewData.Raw.Opponents.numVehicles).
                    Where(i => i.isConnected > 0).
                    Select(i => new Opponent
                    {
                        Coordinates = new double[] { i.worldPosition.x, i.worldPosition.y, i.worldPosition.z },
                        Name = getNameFromBytes(i.driverName),
                        CarName = getNameFromBytes(i.carModel),
                        Position = IsRace ? i.carRealTimeLeaderboardPosition + realTimeOffset : i.carLeaderboardPosition,
                        IsPlayer = getNameFromBytes(i.driverName) == NewData.Raw.StaticInfo.PlayerName,
                        BestLapTime = TimeSpan.FromMilliseconds(i.bestLapMS),
                        LastLapTime = TimeSpan.FromMilliseconds(i.lastLapTimeMS),
                        CurrentLap = i.lapCount + 1,
                        TrackPositionPercent = i.spLineLength,
                        IsCarInPit = i.isCarInPit > 0,
                        IsCarInPitLane = i.isCarInPitline > 0,
                        BestLapSector1 = null,
                        BestLapSector2 = null,
                        BestLapSector3 = null,
                        LastLapSector1 = null,
                        LastLapSector2 = null,
                        LastLapSector3 = null
                    }).ToList();


            }
            // Used when the frame carries no vehicle array.
            return base.GD_Opponents();
        }

        /// <summary>
        /// No separate limiter signal is read; the limiter is reported as on whenever the car is in
        /// the pit lane.
        /// </summary>
        protected override int GD_PitLimiterOn() => GD_IsInPitLane();

        /// <summary>
        /// Searches every vehicle slot, not just the first numVehicles, for a connected car
        /// carrying the player's name. In a race that car's real-time position plus the offset is
        /// returned; otherwise the value comes from Graphics.Position.
        /// </summary>
        protected override int GD_Position()
        {
            if (NewData.Raw.Opponents.vehicle != null)
            {
                var realTimeOffset = this.realTimeOffset(NewData.Raw.Opponents.vehicle, NewData.Raw.Opponents.numVehicles);

                var player = NewData.Raw.Opponents.vehicle.
                    FirstOrDefault(i => i.isConnected > 0 && getNameFromBytes(i.driverName) == NewData.Raw.StaticInfo.PlayerName);

                if (player.isConnected > 0 && IsRace)
                {
                    return player.carRealTimeLeaderboardPosition + realTimeOffset;
                }
            }
            return data.GameNewData.Raw.Graphics.Position;
        }

        protected override double GD_RoadTemperature() => NewData.Raw.Physics.RoadTemp;

        protected override double GD_Rpms() => data.GameNewData.Raw.Physics.Rpms;

        protected override TimeSpan GD_SessionTimeLeft() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.SessionTimeLeft);

        /// <summary>
        /// Removes the enum prefix, so AC_RACE becomes "RACE".
        /// </summary>
        protected override string GD_SessionTypeName() => data.GameNewData.Raw.Graphics.Session.ToString().Replace("AC_", "");

        protected override double GD_SpeedKmh() => data.GameNewData.Raw.Physics.SpeedKmh;

        [NotAvailable]
        protected override int GD_TCActive() => 0;

        /// <summary>
        /// Works like GD_ABSLevel, using the traction-control preset and the raw TC value.
        /// </summary>
        protected override int GD_TCLevel() => data.GameNewData.Raw.Extensions?.TCPreset ?? (int) (NewData.Raw.Physics.TC * 100);

        protected override int GD_TotalLaps() => data.GameNewData.Raw.Graphics.NumberOfLaps;

        /// <summary>
        /// Returns null configuration and static-info track name until a track description is
        /// cached.
        /// </summary>
        protected override string GD_TrackConfig() => NewData.Raw.Track == null ? null : NewData.Raw.Track.TrackConfig;

        protected override string GD_TrackName() => NewData.Raw.Track == null ? data.GameNewData.Raw.StaticInfo.Track : NewData.Raw.Track.Track;

        protected override double GD_Turbo() => data.GameNewData.Raw.Physics.Turbo;

        /// <summary>
        /// These accessors report core temperature for each tyre.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() => data.GameNewData.Raw.Physics.TyreCoreTemperature[0];

        protected override double GD_TyreTemperatureFrontRight() => data.GameNewData.Raw.Physics.TyreCoreTemperature[1];

        protected override double GD_TyreTemperatureRearLeft() => data.GameNewData.Raw.Physics.TyreCoreTemperature[2];

        protected override double GD_TyreTemperatureRearRight() => data.GameNewData.Raw.Physics.TyreCoreTemperature[3];

        /// <summary>
        /// On the left-hand wheels, inner is read from TyreTempO and outer from TyreTempI. The
        /// right-hand wheels use the two arrays the other way round.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.Physics.TyreTempO[0];

        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.Physics.TyreTempM[0];

        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.Physics.TyreTempI[0];

        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.Physics.TyreTempI[1];

        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.Physics.TyreTempM[1];

        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.Physics.TyreTempO[1];

        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.Physics.TyreTempO[2];

        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.Physics.TyreTempM[2];

        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.Physics.TyreTempI[2];

        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.Physics.TyreTempI[3];

        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.Physics.TyreTempM[3];

        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.Physics.TyreTempO[3];

        /// <summary>
        /// Dirt levels are scaled by 100.
        /// </summary>
        protected override double GD_TyreDirtFrontLeft() => data.GameNewData.Raw.Physics.TyreDirtyLevel[0] * 100;

        protected override double GD_TyreDirtFrontRight() => data.GameNewData.Raw.Physics.TyreDirtyLevel[1] * 100;

        protected override double GD_TyreDirtRearLeft() => data.GameNewData.Raw.Physics.TyreDirtyLevel[2] * 100;

        protected override double GD_TyreDirtRearRight() => data.GameNewData.Raw.Physics.TyreDirtyLevel[3] * 100;

        protected override double GD_TyrePressureFrontLeft() => data.GameNewData.Raw.Physics.WheelsPressure[0];

        protected override double GD_TyrePressureFrontRight() => data.GameNewData.Raw.Physics.WheelsPressure[1];

        protected override double GD_TyrePressureRearLeft() => data.GameNewData.Raw.Physics.WheelsPressure[2];

        protected override double GD_TyrePressureRearRight() => data.GameNewData.Raw.Physics.WheelsPressure[3];

        protected override double GD_TyreWearFrontLeft() => data.GameNewData.Raw.Physics.TyreWear[0];

        protected override double GD_TyreWearFrontRight() => data.GameNewData.Raw.Physics.TyreWear[1];

        protected override double GD_TyreWearRearLeft() => data.GameNewData.Raw.Physics.TyreWear[2];

        protected override double GD_TyreWearRearRight() => data.GameNewData.Raw.Physics.TyreWear[3];

        protected override ACRawData GetNewRawData()
        {
            // Extensions is replaced on every frame, so preset values from the previous frame
            // never carry over into this one.
            var RawData = datareader.GetData();
            RawData.Extensions = new Extensions();

            // The session has ended, so the cached car and track are dropped and the next live
            // frame reloads them.
            if (RawData.Graphics.Status == AC_STATUS.AC_OFF)
            {
                //New rawdata without car and track.
                currentTrack = null;
                currentCar = null;
            }


            // Reloads the car when none is cached or when the reported model string differs from
            // the one stored at the last load.
            if (RawData.Graphics.Status == AC_STATUS.AC_LIVE)
            {
                //get car from staticinfo
                if (currentCar == null || currentCar.AsReportedCarModel != RawData.StaticInfo.CarModel)
                {
                    if (!String.IsNullOrWhiteSpace(RawData.StaticInfo.CarModel))
                    {
                        Logging.Current.Debug("Getting AC current car");
                        // When static info cannot be resolved to a car, the car is instead taken
                        // from the game's settings.
                        currentCar = ACHelper.GetCarData(RawData.StaticInfo);
                        if (currentCar == null || currentCar.IsMissing)
                        {
                            //if failed, get getCarData from json
                            currentCar = ACHelper.GetCarDataFromGameSettings();
                        }
                        Logging.Current.DebugFormat("Current car found {0}", currentCar.CarInfo?.name);
                        // The reported model is stored even when the fallback resolved a different
                        // car, so the comparison above stays equal and the load is not repeated on
                        // every frame.
                        currentCar.AsReportedCarModel = RawData.StaticInfo.CarModel;
                    }
                    RawData.Car = currentCar;
                }
            }

            if (RawData.Graphics.Status == AC_STATUS.AC_LIVE && currentCar != null)
            {
                // The factory is set on every live frame, before the lookup tables are fetched.
                Acd.Factory = new AcdFactory();

                // Preset index is the key of the table entry nearest the raw value, plus one. For
                // example, with table {0: 0.1, 1: 0.2, 2: 0.3} and TC 0.22, the distances are
                // 0.12, 0.02 and 0.08, so key 1 is chosen and the preset is 2. With no table, or
                // TC at 0, the preset is 1 or 0. The count is never below 1.
                var lut = LutManager.GetLut("TRACTION_CONTROL", currentCar.Model, ACHelper.GetAsettoCorsaPath());

                if (lut.Count == 0 || RawData.Physics.TC == 0)
                {
                    RawData.Extensions.TCPreset = (RawData.Physics.TC > 0) ? 1 : 0;
                }
                else
                {
                    // OrderBy is stable, so on equal distances the entry enumerated first wins.
                    RawData.Extensions.TCPreset = lut.OrderBy(i => Math.Abs(RawData.Physics.TC - i.Value)).First().Key + 1;
                }
                RawData.Extensions.TCPresetCount = Math.Max(lut.Count, 1);

                // ABS follows the same nearest-entry rule as traction control.
                lut = LutManager.GetLut("ABS", currentCar.Model, ACHelper.GetAsettoCorsaPath());

                if (lut.Count == 0 || RawData.Physics.Abs == 0)
                {
                    RawData.Extensions.ABSPreset = (RawData.Physics.Abs > 0) ? 1 : 0;
                }
                else
                {
                    RawData.Extensions.ABSPreset = lut.OrderBy(i => Math.Abs(RawData.Physics.Abs - i.Value)).First().Key + 1;
                }
                RawData.Extensions.ABSPresetCount = Math.Max(lut.Count, 1);
            }


            // Reloads the track when none is cached, or when the reported code or configuration
            // differs; a null configuration compares equal to an empty one.
            if (RawData.Graphics.Status == AC_STATUS.AC_LIVE)
            {
                //get track from staticinfo
                if (currentTrack == null ||
                    currentTrack.AsReportedTrackCode != RawData.StaticInfo.Track ||
                    (currentTrack.AsReportedTrackConfig ?? "") != (RawData.StaticInfo.TrackConfiguration ?? ""))
                {
                    if (!String.IsNullOrWhiteSpace(RawData.StaticInfo.Track))
                    {
                        currentTrack = ACHelper.GetCurrentTrack(RawData.StaticInfo);
                        RawData.Track = currentTrack;
                    }
                }
            }
            // Assigned for every status, so paused and other non-live frames still carry the last
            // known car and track; after AC_OFF both are null.
            RawData.Track = currentTrack;
            RawData.Car = currentCar;

            return RawData;
        }

        /// <summary>
        /// Any status other than live, including AC_PAUSE, counts as paused.
        /// </summary>
        protected override bool IsGamePaused() => NewData.Raw.Graphics.Status != AC_STATUS.AC_LIVE;

        /// <summary>
        /// Losing the game also drops the caches, so a restarted game reloads its car and track.
        /// </summary>
        protected override bool IsGameRunning()
        {
            bool running = CheckGameRunning();
            if (!running)
            {
                currentTrack = null;
                currentCar = null;
            }
            return running;
        }

        /// <summary>
        /// Entering sector 2 stores the last sector time as sector 1, and entering sector 3 stores
        /// it as sector 2. Returning to sector 1 clears both for the new lap. For example, entering
        /// sector 2 with a last sector time of 31500 ms stores 31.5 s. The assignment repeats on
        /// every frame spent in that sector.
        /// </summary>
        protected override void PreParseData()
        {
            if (data.GameRunning)
            {
                var current = GD_CurrentSectorIndex();
                if (current == 2)
                {//sector 1
                    Sector1 = GD_LastSectorTime();
                    if (Sector1 <= TimeSpan.Zero)
                        Sector1 = null;
                }
                if (current == 3)
                {//sector 2
                    Sector2 = GD_LastSectorTime();
                    if (Sector2 <= TimeSpan.Zero)
                        Sector2 = null;
                }
                if (current == 1)
                {
                    Sector1 = null;
                    Sector2 = null;
                }
            }
        }

        /// <summary>
        /// The game process whose Exited event has a handler attached. It is compared by reference,
        /// so the handler is added once per new process object.
        /// </summary>
        Process exitWatched;

        /// <summary>
        /// Requires both an install path and a running reader. It sets data.GamePath, which GetCar
        /// and GetTrack need before they can return anything.
        /// </summary>
        private bool CheckGameRunning()
        {
            string acpath = ACHelper.GetAsettoCorsaPath();
            if (acpath == null || !datareader.IsRunning)
                return false;
            // One handler per game process; it clears the cached car and track when the game exits.
            if (exitWatched != ACHelper.lastprocess)
            {
                exitWatched = ACHelper.lastprocess;
                exitWatched.Exited += delegate { currentCar = null; currentTrack = null; };
            }
            data.GamePath = acpath;
            return true;
        }
        

        /// <summary>
        /// If any of the first numVehicles slots reports real-time position 0, positions are
        /// zero-based and 1 is returned; otherwise 0. For example, positions 0, 1 and 2 become 1, 2
        /// and 3.
        /// </summary>
        int realTimeOffset(acsVehicleInfo[] vehicles, int numVehicles)
        {
            for (int i = 0; i < numVehicles; i++)
            {
                if (vehicles[i].carRealTimeLeaderboardPosition == 0)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Slip, wheel rotation and suspension velocity declared here are the values
        /// GD_FeedbackData fills in.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,//might not be real sensor, altho it's helpful
            GearGrinding = false,
            RPM = true,
            WheelsRumble = false,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            YawPitchRoll = true,
            SuspensionPosition = false
        };

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is only computed above 1 km/h and when a previous frame exists; otherwise
            // the result carries just the default maximum speed.
            bool hasData = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            FeedbackData ret = new FeedbackData()
            {
                DefaultMaxSpeed = 150,//Estimation
            };
            if (hasData)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Velocity is the change in travel divided by the time between packets, so a
                    // change of 0.002 over 0.01 s gives 0.2 per second.
                    ret.SuspensionVelocity[i] = (data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    ret.SuspensionPosition[i] = data.GameNewData.Raw.Physics.SuspensionTravel[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    ret.WheelSlip[i] = data.GameNewData.Raw.Physics.WheelSlip[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    // The angular speed is divided by 2π, so 62.83 gives 10.
                    ret.WheelRPS[i] = (data.GameNewData.Raw.Physics.WheelAngularSpeed[i]) / (Math.PI * 2);
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Both stored-energy readings are scaled by 1000 and the larger one is reported; GD_ERSMax
        /// likewise takes the larger of the two capacities.
        /// </summary>
        protected override double GD_ERSStored() => Math.Max(NewData.Raw.Physics.KersCurrentKJ * 1000, NewData.Raw.Physics.ErsPowerLevel * 1000);
        protected override double GD_ERSMax() => Math.Max(NewData.Raw.StaticInfo.KersMaxJ, NewData.Raw.StaticInfo.ErsMaxJ);
    }
}
