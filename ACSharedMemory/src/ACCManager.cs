/*
 * Adapts a racing game's telemetry to the shared game-manager base class, drawing on two sources.
 * An ACCReader polls the game's shared memory. A UDP broadcasting client, rebuilt whenever UDPPort
 * is set, pushes track, session and per-car updates into TrackData, RealtimeData and
 * RealtimeCarUpdates. When IsGameRunning is called, CheckGameRunning combines the reader's
 * physics, graphics and static blocks with the current UDP state into LastData, which
 * GetNewRawData then hands to the base class as the next raw sample. The GD_ overrides read that
 * sample through NewData or data.GameNewData, mostly rescaling or re-indexing single fields, while
 * SpectatorMode switches several of them to broadcast values and PreParseData carries sector split
 * times across samples.
 */
using ACSharedMemory.ACC.Helper;
using ACSharedMemory.ACC.Reader;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using ksBroadcastingNetwork;
using ksBroadcastingNetwork.Structs;
using SimHub;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WoteverCommon.Extensions;

namespace ACSharedMemory
{
    /// <summary>
    /// Game manager that reads shared memory for the driven car and a UDP broadcast for session,
    /// track and opponent data, reporting its running, paused and in-race state back to the UDP
    /// client.
    /// </summary>
    [GameInstallManager(typeof(ACCInstallManager))]
    public class ACCManager : GameManagerBase<ACCRawData, ACCReader>, IUDPGame, ICarManager
    {
        /// <summary>
        /// Null until UDPPort is first set, which is why every use below goes through a
        /// null-conditional call.
        /// </summary>
        private ACCUdpRemoteClient client;
        /// <summary>
        /// Cache of correction tables keyed by car model, filled lazily by GD_BrakeBias and never
        /// cleared, so each model's table is built once per manager instance.
        /// </summary>
        private Dictionary<string, CorrectionLookupTable> BrakeBiasCorrection { get; } = new Dictionary<string, CorrectionLookupTable>();
        /// <summary>
        /// Time of sector one of the current lap, written by PreParseData; null when not yet known
        /// or when the game reported a non-positive time.
        /// </summary>
        private TimeSpan? Sector1;
        /// <summary>
        /// Duration of sector two alone, not cumulative; GD_Sector2Time adds Sector1 to it.
        /// </summary>
        private TimeSpan? Sector2;

        /// <summary>
        /// Virtual, so a subclass can turn it on; while false, values come from shared memory and
        /// the UDP data is used only for opponents and track length.
        /// </summary>
        public virtual bool SpectatorMode { get { return false; } }
        /// <summary>
        /// Reports 0 when no client exists yet; setting a value always builds a new client.
        /// </summary>
        public override int UDPPort {
            get { return client?.Port ?? 0; }
            set {
                // The previous client is disposed first so its connection and its event
                // subscriptions do not stay alive beside the new one.
                client?.Dispose();
                // The new client's message handler gets the four handlers below, so all broadcast
                // data flows into this manager's properties.
                client = new ACCUdpRemoteClient("127.0.0.1", value, "SimHub", "asd", "", 16);
                client.MessageHandler.OnConnectionStateChanged += MessageHandler_OnConnectionStateChanged;
                client.MessageHandler.OnRealtimeCarUpdate += MessageHandler_OnRealtimeCarUpdate;
                client.MessageHandler.OnRealtimeUpdate += MessageHandler_OnRealtimeUpdate;
                client.MessageHandler.OnTrackDataUpdate += MessageHandler_OnTrackDataUpdate;
            }
        }

        /// <summary>
        /// Replaces the whole track record; it is cleared again on disconnect.
        /// </summary>
        private void MessageHandler_OnTrackDataUpdate(string sender, TrackData trackUpdate) {
            TrackData = trackUpdate;
        }

        private void MessageHandler_OnRealtimeUpdate(string sender, RealtimeUpdate update) {
            RealtimeData = update;
        }

        /// <summary>
        /// Stores the incoming car update and then re-ranks every known car by completed laps plus
        /// spline position. For example, a car on 6 laps at 0.1 (6.1) ranks ahead of one on 5 laps
        /// at 0.9 (5.9), becoming position 1 and 2 respectively. The dictionary is created on first
        /// use because a disconnect sets it back to null.
        /// </summary>
        private void MessageHandler_OnRealtimeCarUpdate(string sender, RealtimeCarUpdate carUpdate) {
            RealtimeCarUpdates = RealtimeCarUpdates ?? new ConcurrentDictionary<int, RealtimeCarUpdate>();
            // The lock keeps one update's ranking pass from interleaving with another's, so
            // positions are always assigned over a single consistent set of cars.
            lock (carUpdatesLock)
            {
                // Keyed by CarIndex, so a car that reports again replaces its earlier entry and is
                // ranked once.
                RealtimeCarUpdates.AddOrUpdate(carUpdate.CarIndex, k => carUpdate, (k, o) => carUpdate);
                var realTimePos = 1;
                // Cars with equal sums receive consecutive positions in whatever order the
                // dictionary enumerates them.
                foreach (var pair in RealtimeCarUpdates.OrderByDescending(i=> i.Value.Laps + i.Value.SplinePosition))
                {
                    // The position is written onto the stored update object, which ToOpponent
                    // later reads as RacePosition in race sessions.
                    pair.Value.RacePosition = realTimePos;
                    realTimePos++;
                }
            }
        }

        /// <summary>
        /// On failure or disconnect all three broadcast properties are cleared, so GD_Opponents
        /// falls back to the base implementation and spectator getters return their defaults.
        /// </summary>
        private void MessageHandler_OnConnectionStateChanged(int connectionId, bool connectionSuccess, bool isReadonly, string error) {
            if (connectionSuccess) {
                Logging.Current.Info($"ACC UDP broadcasting data connected (connectionId #{connectionId})");
            } else {
                Logging.Current.Info($"ACC UDP broadcasting data disconnected {error} (connectionId #{connectionId})");
                TrackData = null;
                RealtimeData = null;
                RealtimeCarUpdates = null;
            }
        }

        /// <summary>
        /// Reports 0 as the maximum gear count.
        /// </summary>
        protected override int GD_MaxGears() {
            return 0;
        }

        /// <summary>
        /// Declares which feedback channels GD_FeedbackData fills; wheel speed and gear grinding
        /// are marked as not provided.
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
                YawPitchRollCalibrationRate = 99,
                Velocity = true,
                TCActive = true,
                ABSActive = true
            };
        }

        protected override FeedbackData GD_FeedbackData() {
            // Feedback needs a previous sample for the suspension differences and more than 1 km/h
            // of speed; otherwise only DefaultMaxSpeed is set on the returned object.
            var hasMotion = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var feedback = new FeedbackData { DefaultMaxSpeed = 150 };
            if (hasMotion) {
                feedback.TCActive = GD_TCActive();
                feedback.ABSActive = GD_ABSActive();
                // If two samples share a PacketTime this is 0, and the double division below
                // yields infinity or NaN rather than throwing.
                var elapsedSeconds = (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                for (int wheel = 0; wheel < 4; wheel++) {
                    // Suspension velocity is the travel change divided by elapsed time, for
                    // example 0.050 to 0.052 over 0.01 s gives 0.2 per second.
                    feedback.SuspensionVelocity[wheel] = (data.GameNewData.Raw.Physics.SuspensionTravel[wheel] - data.GameOldData.Raw.Physics.SuspensionTravel[wheel]) / elapsedSeconds;
                    feedback.WheelSlip[wheel] = data.GameNewData.Raw.Physics.WheelSlip[wheel];
                    // Angular speed in radians per second becomes revolutions per second, so 2π
                    // rad/s gives 1.
                    feedback.WheelRPS[wheel] = data.GameNewData.Raw.Physics.WheelAngularSpeed[wheel] / (2 * Math.PI);
                    // Kerb vibration is a single car-wide value, so all four wheels rumble
                    // together at 1 whenever its magnitude exceeds 0.01.
                    feedback.WheelRumble[wheel] = Math.Abs(data.GameNewData.Raw.Physics.kerbVibration) > 0.01 ? 1 : 0;
                }
            }
            return feedback;
        }

        /// <summary>
        /// Guards only the ranking pass in the car update handler.
        /// </summary>
        private object carUpdatesLock = new object();

        /// <summary>
        /// The shared-memory reader starts as soon as the manager is built and runs until Exit
        /// stops it.
        /// </summary>
        public ACCManager() {
            datareader = new ACCReader();
            datareader.Start();
        }

        /// <summary>
        /// Menus are never reported; pause and race state come from IsGamePaused and IsGameInRace.
        /// </summary>
        protected override bool IsGameInMenus() {
            return false;
        }

        /// <summary>
        /// True when the shared-memory session type is a race.
        /// </summary>
        private bool IsRace {
            get {
                return NewData.Raw.Graphics.Session == ACSharedMemory.ACC.MMFModels.AC_SESSION_TYPE.AC_RACE;
            }
        }

        /// <summary>
        /// Built by CheckGameRunning and returned by GetNewRawData; null until the game is first
        /// seen running.
        /// </summary>
        public ACCRawData LastData { get; private set; }
        public TrackData TrackData { get; private set; }
        public RealtimeUpdate RealtimeData { get; private set; }
        public ConcurrentDictionary<int, RealtimeCarUpdate> RealtimeCarUpdates { get; private set; }

        /// <summary>
        /// The raw gear is offset by one before mapping: raw 0 becomes -1 and returns "R", raw 1
        /// becomes 0 and returns "N", and raw 3 becomes 2 and returns "2".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear--;
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }

        /// <summary>
        /// Track length comes only from the UDP track data and is 0 before any arrives.
        /// </summary>
        protected override double GD_TrackLength() {
            return TrackData?.TrackMeters ?? 0;
        }

        /// <summary>
        /// Decodes a fixed-size UTF-8 buffer by trimming trailing NULs and whitespace, then cutting
        /// at the first NUL still inside. For example "Abc\0x\0\0" trims to "Abc\0x" and is cut to
        /// "Abc"; an all-NUL buffer gives an empty string.
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            string newName = Encoding.UTF8.GetString(name).TrimEnd('\0').Trim();
            int lastIndex = newName.IndexOf('\0');
            if (lastIndex >= 0)
                newName = newName.Substring(0, lastIndex);
            return newName;
        }

        /// <summary>
        /// Disconnects and disposes the UDP client before stopping the reader started in the
        /// constructor.
        /// </summary>
        public override void Exit()
        {
            client?.Disconnect();
            client?.Dispose();
            datareader.Stop();
        }

        /// <summary>
        /// Takes the larger of the two stored-energy fields, each scaled by 1000; for example 2.5
        /// and 0 give 2500.
        /// </summary>
        protected override double GD_ERSStored()
        {
            //Shared data has kJ. convert to Joule.
            return Math.Max(NewData.Raw.Physics.KersCurrentKJ * 1000, NewData.Raw.Physics.ErsPowerLevel * 1000);
        }

        /// <summary>
        /// Max stored ERS energie within battery in Joule
        /// </summary>
        protected override double GD_ERSMax()
        {
            // Whichever of the two static maximum fields is larger is used, so a car that fills
            // only one of them still reports a value.
            return Math.Max(NewData.Raw.StaticInfo.KersMaxJ, NewData.Raw.StaticInfo.ErsMaxJ);
        }

        protected override int? GD_EngineMap()
        {
            return NewData.Raw.Graphics.EngineMap + 1 /* 0-based */;
        }

        /// <summary>
        /// Builds a sample with every per-wheel and per-axis array allocated at the size the
        /// getters index into, so reading it through the GD_ methods does not hit null arrays.
        /// </summary>
        public override ACCRawData GetDataSample()
        {
            return new ACCRawData {
                Realtime = new RealtimeUpdate(),
                Track = new TrackData(),
                Graphics = new ACSharedMemory.ACC.MMFModels.Graphics {

                },
                Physics = new ACSharedMemory.ACC.MMFModels.Physics {
                    Velocity = new float[3],
                    LocalVelocity = new float[3],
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
                    TyreContactPoint = new ACSharedMemory.ACC.MMFModels.Coordinates[4],
                    TyreContactNormal = new ACSharedMemory.ACC.MMFModels.Coordinates[4],
                    TyreContactHeading = new ACSharedMemory.ACC.MMFModels.Coordinates[4],
                    padLife = new float[4],
                    discLife = new float[4],
                    brakePressure = new float[4]
                },                
                StaticInfo = new ACSharedMemory.ACC.MMFModels.StaticInfo {

                }
            };
        }

        /// <summary>
        /// In spectator mode being in race only means broadcast data arrived recently.
        /// </summary>
        public override bool IsGameInRace() {
            if (SpectatorMode) {
                return IsBroadcastAlive();
            } else {
                // Live or paused status counts as in race, provided the current lap timer is below
                // the same cutoff the lap-time getters treat as no time.
                var inrace = (NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_LIVE || NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_PAUSE) && data.GameNewData.Raw.Graphics.iCurrentTime < 214748300;
                // The UDP client is told the computed state on every call.
                client?.SetStatus(inrace);
                return inrace;
            }
        }

        private bool IsBroadcastAlive() {
            // Alive means a client exists and its last data arrived less than 5 seconds ago.
            return client != null && (DateTime.Now - client.LastDataReceived).TotalSeconds < 5;
        }

        protected override int GD_ABSActive()
        {
            // Reports 1 whenever the raw ABS value is positive.
            return (NewData.Raw.Physics.Abs > 0 ? 1 : 0);
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return NewData.Raw.Graphics.ABS;
        }

        protected override double GD_AirTemperature()
        {
            // In spectator mode the broadcast ambient temperature is used, or 0 before any
            // realtime update.
            if (SpectatorMode) {
                return RealtimeData?.AmbientTemp ?? 0;
            } else {
                return NewData.Raw.Physics.AirTemp;
            }
        }

        protected override TimeSpan GD_AllTimeBest()
        {
            return TimeSpan.Zero;
        }

        protected override TimeSpan GD_BestLapTime() {
            // Raw values at or above the cutoff are reported as a zero lap time.
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iBestTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iBestTime);
        }
        protected override double GD_Brake()
        {
            // The raw pedal value is scaled by 100, so 0.5 becomes 50.
            return data.GameNewData.Raw.Physics.Brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // A correction table for the current car model is built once and cached. Each call
            // hands it the raw bias times 100 (0.58 becomes 58), and the table decides the
            // returned value.
            return BrakeBiasCorrection.GetOrAdd(GD_CarModel(), () => CorrectionLookupTable.For(this, "BrakeBias", GD_CarModel()), false).GetValueOrDefault(NewData.Raw.Physics.BrakeBias * 100);
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Index 0 to 3 map to front left, front right, rear left and rear right, matching the
            // other per-wheel getters.
            return NewData.Raw.Physics.BrakeTemp[0];
        }
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.Physics.BrakeTemp[1];
        }
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.Physics.BrakeTemp[2];
        }
        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.Physics.BrakeTemp[3];
        }
        protected override double[] GD_CarCoordinates()
        {
            // Finds the player's slot in the car ID list; a missing car is mapped to a huge index
            // so the single bounds check below returns null for both cases.
            var coordinateIndex = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, data.GameNewData.Raw.Graphics.PlayerCarID);
            if (coordinateIndex == -1)
                coordinateIndex = 999999;
            if (coordinateIndex >= data.GameNewData.Raw.Graphics.CarCoordinates.Length)
                return null;
            // Each float coordinate is widened to double.
            return data.GameNewData.Raw.Graphics.CarCoordinates[coordinateIndex].Coordinates().Select(i => (double)i).ToArray();
        }
        protected override double GD_CarDamage1()
        {
            // The damage array has five entries, read one per GD_CarDamage method.
            return data.GameNewData.Raw.Physics.CarDamage[0];
        }
        protected override double GD_CarDamage2()
        {
            return data.GameNewData.Raw.Physics.CarDamage[1];
        }
        protected override double GD_CarDamage3()
        {
            return data.GameNewData.Raw.Physics.CarDamage[2];
        }
        protected override double GD_CarDamage4()
        {
            return data.GameNewData.Raw.Physics.CarDamage[3];
        }
        protected override double GD_CarDamage5()
        {
            return data.GameNewData.Raw.Physics.CarDamage[4];
        }
        protected override string GD_CarModel()
        {
            return NewData.Raw.StaticInfo.CarModel;
        }
        protected override double GD_Clutch()
        {
            // The clutch value is inverted and scaled, so raw 1 gives 0 and raw 0.25 gives 75.
            return 100 - NewData.Raw.Physics.Clutch * 100;
        }
        protected override int GD_CompletedLaps()
        {
            return data.GameNewData.Raw.Graphics.CompletedLaps;
        }
        protected override TimeSpan GD_CurrentLapTime() {
            // Uses the same cutoff as the other lap-time getters.
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iCurrentTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iCurrentTime);
        }
        protected override int GD_CurrentSectorIndex() {
            // The 0-based raw index becomes 1-based, which PreParseData relies on when it compares
            // against 1, 2 and 3.
            return NewData.Raw.Graphics.CurrentSectorIndex + 1;
        }
        public override double GD_OrientationPitch()
        {
            // The two negations cancel, so pitch keeps the raw sign in degrees; for example 0.1
            // rad gives about 5.73.
            return -1 * GeometryUtilities.RadianToDegree(-1 * data.GameNewData.Raw.Physics.Pitch);
        }
        public override double GD_OrientationRoll()
        {
            // Roll is negated once, so its sign is flipped relative to the raw value.
            return GeometryUtilities.RadianToDegree(-1 * data.GameNewData.Raw.Physics.Roll);
        }

        public override double GD_OrientationYaw()
        {
            // As with pitch, the negations cancel and heading keeps its raw sign in degrees.
            return -1 * GeometryUtilities.RadianToDegree(-1 * data.GameNewData.Raw.Physics.Heading);
        }

        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
        protected override double? GD_DeltaToSessionBest()
        {
            // Milliseconds become seconds, so 250 gives 0.25.
            return NewData.Raw.Graphics.iDeltaLapTime / 1000.0;
        }
        protected override int GD_DRSAvailable()
        {
            return NewData.Raw.Physics.DrsAvailable;
        }
        protected override int GD_DRSEnabled()
        {
            return (int)NewData.Raw.Physics.Drs;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Physics.waterTemperature;
        }
        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        protected override int GD_Flag_Black()
        {
            // Each flag method compares against one enum value, so at most one of them returns 1
            // for a given sample.
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_BLACK_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_Blue()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_BLUE_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_Orange()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_ORANGE_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_Green()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_GREEN_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_Checkered()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_CHECKERED_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_White()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_WHITE_FLAG ? 1 : 0);
        }
        protected override int GD_Flag_Yellow()
        {
            return (NewData.Raw.Graphics.Flag == ACSharedMemory.ACC.MMFModels.AC_FLAGS.ACC_YELLOW_FLAG ? 1 : 0);
        }
        protected override double GD_Fuel()
        {
            return data.GameNewData.Raw.Physics.Fuel;
        }
        protected override double GD_Throttle()
        {
            // The raw value is scaled by 100.
            return data.GameNewData.Raw.Physics.Gas * 100.0;
        }
        protected override string GD_Gear()
        {
            // Shares the raw gear decoding with any other caller of GetGear.
            return GetGear(NewData.Raw.Physics.Gear);
        }
        protected override int GD_IsInPit()
        {
            // Any positive raw value is reported as 1.
            return (data.GameNewData.Raw.Graphics.IsInPit > 0 ? 1 : 0);
        }
        protected override int GD_IsInPitLane()
        {
            return (data.GameNewData.Raw.Graphics.IsInPitLane > 0 ? 1 : 0);
        }
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iLastTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iLastTime);
        }

        protected TimeSpan GD_LastSectorTime() {
            // Unlike the lap-time getters, no cutoff is applied here; PreParseData instead treats
            // non-positive results as unknown.
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.LastSectorTime);
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            return Sector1;
        }
        protected override TimeSpan? GD_Sector2Time()
        {
            // Returns the elapsed time at the end of sector two, for example 30 s plus 35 s gives
            // 65 s; lifted addition makes it null if either part is null.
            return Sector2 + Sector1;
        }

        protected override double GD_MaxFuel()
        {
            return data.GameNewData.Raw.StaticInfo.MaxFuel;
        }

        protected override double GD_MaxRpm()
        {
            return data.GameNewData.Raw.StaticInfo.MaxRpm;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override List<Opponent> GD_Opponents()
        {
            // Opponents need both the per-car snapshot and a realtime update, because ToOpponent
            // reads the session type from the latter.
            if (NewData.Raw.Cars != null && data.GameNewData.Raw.Realtime != null) {
                return NewData.Raw.Cars.Select(i => ToOpponent(i)).ToList();
            }
            // Falls back to the base implementation whenever either broadcast source is missing.
            return base.GD_Opponents();
        }

        private Opponent ToOpponent(KeyValuePair<int, RealtimeCarUpdate> i) {
            // Race sessions use the lap-plus-spline ranking computed on each car update, while
            // other sessions use the position the broadcast reports.
            var raceSession = data.GameNewData.Raw.Realtime.SessionType == RaceSessionType.Race;
            // No car is marked as the player in spectator mode.
            var isPlayer = !SpectatorMode && i.Value.CarIndex == data.GameNewData.Raw.Graphics.PlayerCarID;
            // Uses the same missing-car trick as GD_CarCoordinates, so an opponent not in the
            // shared-memory list gets null coordinates.
            var coordinateIndex = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, i.Value.CarIndex);
            if (coordinateIndex == -1)
                coordinateIndex = 999999;
            // The name comes from the currently active driver in the entry, lap times fall back to
            // zero when missing, and both pit flags are set whenever the car location's name
            // contains "pit", ignoring case.
            return new Opponent {
                Coordinates = coordinateIndex < data.GameNewData.Raw.Graphics.CarCoordinates.Length ? data.GameNewData.Raw.Graphics.CarCoordinates[coordinateIndex].Coordinates().Select(j => (double)j).ToArray() : null,
                Name = i.Value.CarEntry.Drivers[i.Value.DriverIndex].FirstName + " " + i.Value.CarEntry.Drivers[i.Value.DriverIndex].LastName,
                Position = raceSession ? i.Value.RacePosition : i.Value.Position,
                IsPlayer = isPlayer,
                BestLapTime = TimeSpan.FromMilliseconds(i.Value.BestSessionLap.LaptimeMS ?? 0),
                LastLapTime = TimeSpan.FromMilliseconds(i.Value.LastLap.LaptimeMS ?? 0),
                CurrentLap = i.Value.Laps,
                TrackPositionPercent = i.Value.SplinePosition,
                IsCarInPit = i.Value.CarLocation.ToString().ToLower().Contains("pit"),
                IsCarInPitLane = i.Value.CarLocation.ToString().ToLower().Contains("pit"),
                Speed = i.Value.Kmh,
                CarNumber = i.Value.CarEntry.RaceNumber.ToString(),
                BestLapSector1 = null,
                BestLapSector2 = null,
                BestLapSector3 = null,
                LastLapSector1 = null,
                LastLapSector2 = null,
                LastLapSector3 = null,
            };
        }

        protected override int GD_PitLimiterOn()
        {
            // Any positive raw value is reported as 1.
            return (data.GameNewData.Raw.Physics.PitLimiterOn > 0 ? 1 : 0);
        }
        protected override int GD_Position()
        {
            return data.GameNewData.Raw.Graphics.Position;
        }

        protected override double GD_RoadTemperature()
        {
            if (SpectatorMode) {
                // In spectator mode the broadcast track temperature is used, or 0 before any
                // realtime update.
                return RealtimeData?.TrackTemp ?? 0;
            } else {
                return NewData.Raw.Physics.RoadTemp;
            }
        }
        protected override double GD_Rpms()
        {
            return data.GameNewData.Raw.Physics.Rpms;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            if (SpectatorMode) {
                // Spectator mode reads the broadcast remaining time and returns zero before any
                // realtime update.
                return RealtimeData?.RemainingTime ?? TimeSpan.Zero;
            } else {
                // Otherwise the shared-memory value is converted from milliseconds.
                return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.SessionTimeLeft);
            }
        }

        protected override string GD_SessionTypeName()
        {
            if (SpectatorMode) {
                // When RealtimeData is null the nullable session type is null, and its ToString
                // returns an empty string.
                return (RealtimeData?.SessionType).ToString();
            } else {
                // The enum name loses its prefix, so AC_RACE becomes "RACE".
                return data.GameNewData.Raw.Graphics.Session.ToString().Replace("AC_", "");
            }
        }

        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.Physics.SpeedKmh;
        }

        protected override int GD_TCActive()
        {
            // Any positive raw TC value is reported as 1.
            return (NewData.Raw.Physics.TC > 0 ? 1 : 0);
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return NewData.Raw.Graphics.TC;
        }

        protected override int GD_TotalLaps()
        {
            return data.GameNewData.Raw.Graphics.NumberOfLaps;
        }

        protected override string GD_TrackConfig()
        {
            // The placeholder "track config" is turned into null so no configuration is reported.
            return NewData.Raw.StaticInfo.TrackConfiguration != "track config" ? NewData.Raw.StaticInfo.TrackConfiguration : null;
        }
        protected override string GD_TrackName()
        {
            if (SpectatorMode) {
                // Spectator mode reads the track name from the UDP track data, which is null
                // before any arrives.
                return TrackData?.TrackName;
            }
            return NewData.Raw.StaticInfo.Track;
        }
        protected override double GD_Turbo()
        {
            return data.GameNewData.Raw.Physics.Turbo;
        }
        protected override double GD_TyreTemperatureFrontLeft()
        {
            // These four getters report core temperature, one per wheel in the usual index order.
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[0];
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[1];
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[2];
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[3];
        }
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Left-side wheels read their inner value from TyreTempO and outer value from
            // TyreTempI, while right-side wheels read them the other way round.
            return NewData.Raw.Physics.TyreTempO[0];
        }
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.Physics.TyreTempM[0];
        }
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.Physics.TyreTempI[0];
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.Physics.TyreTempI[1];
        }
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.Physics.TyreTempM[1];
        }
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.Physics.TyreTempO[1];
        }
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.Physics.TyreTempO[2];
        }
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.Physics.TyreTempM[2];
        }
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.Physics.TyreTempI[2];
        }
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.Physics.TyreTempI[3];
        }
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.Physics.TyreTempM[3];
        }
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.Physics.TyreTempO[3];
        }
        protected override double GD_TyreDirtFrontLeft()
        {
            // The raw dirt level is scaled by 100.
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[0] * 100;
        }
        protected override double GD_TyreDirtFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[1] * 100;
        }
        protected override double GD_TyreDirtRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[2] * 100;
        }
        protected override double GD_TyreDirtRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[3] * 100;
        }
        protected override double GD_TyrePressureFrontLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[0];
        }
        protected override double GD_TyrePressureFrontRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[1];
        }
        protected override double GD_TyrePressureRearLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[2];
        }
        protected override double GD_TyrePressureRearRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[3];
        }
        protected override double GD_TyreWearFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[0];
        }
        protected override double GD_TyreWearFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[1];
        }
        protected override double GD_TyreWearRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[2];
        }
        protected override double GD_TyreWearRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[3];
        }

        protected override ACCRawData GetNewRawData() {
            // Hands the base class the snapshot built by the most recent CheckGameRunning, which
            // is null before the game is first detected.
            return LastData;
        }

        public override bool IsSpectating() {
            return SpectatorMode;
        }

        protected override bool IsGamePaused()
        {
            if (SpectatorMode) {
                // In spectator mode the client is asked to connect on every call and the game is
                // never reported paused.
                client?.AutoConnect();
                return false;
            } else {
                var paused = NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_PAUSE;
                // The client is told it is active whenever the game is not paused, and it
                // auto-connects only in that case.
                client?.SetStatus(!paused);
                if (!paused)
                    client?.AutoConnect();
                return paused;
            }
        }

        public override int GD_TurnIndicatorLeft()
        {
            // Any positive raw value is reported as 1.
            return NewData.Raw.Graphics.directionLightsLeft > 0 ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.Graphics.directionLightsRight > 0 ? 1 : 0;
        }

        protected override bool IsGameRunning() {
            // The running state is passed to the UDP client on each check.
            var res = CheckGameRunning();
            client?.SetStatus(res);
            return res;
        }

        /// <summary>
        /// Tracks sector times from the 1-based current sector. On entering sector 2 the last
        /// sector time is sector one (say 31.2 s) and becomes Sector1; in sector 3 the last sector
        /// time becomes Sector2; back in sector 1 both are cleared for the new lap. Because this
        /// runs on every sample, the values are simply rewritten while the car stays in a sector.
        /// </summary>
        protected override void PreParseData()
        {
            if (data.GameRunning)
            {
                var sector = GD_CurrentSectorIndex();
                if(sector == 2)
                {
                    Sector1 = GD_LastSectorTime();
                    // A non-positive time is stored as null, which also makes the cumulative
                    // GD_Sector2Time null.
                    if (Sector1 <= TimeSpan.Zero)
                        Sector1 = null;
                }
                if (sector == 3)
                {
                    Sector2 = GD_LastSectorTime();
                    if (Sector2 <= TimeSpan.Zero)
                        Sector2 = null;
                }
                if (sector == 1)
                {
                    Sector1 = null;
                    Sector2 = null;
                }
            }
        }

        /// <summary>
        /// Stays at its default minimum value until the packet ID is first seen to change, so the
        /// freshness check below fails until then.
        /// </summary>
        DateTime lastPacketIdChange;
        /// <summary>
        /// Null before the first sample, so the first sample ever read does not count as a change.
        /// </summary>
        int? lastPacketId = null;
        private bool CheckGameRunning() {
            // The game process must exist and the reader must be running before shared memory is
            // read at all.
            var res = GetGameProcess() != null;

            if (!res) {
                return false;
            }

            res = res && datareader.IsRunning;

            if (!res) {
                return false;
            }

            // Reads the current shared-memory blocks and pairs them with the latest UDP state. The
            // car map is copied into a new dictionary, so cars added or removed later by the UDP
            // handler do not change this snapshot's set of keys.
            var acc = datareader.GetData();
            LastData = new ACCRawData {
                StaticInfo = acc.StaticInfo,
                Graphics = acc.Graphics,
                Physics = acc.Physics,
                Cars = RealtimeCarUpdates == null ? null : RealtimeCarUpdates.ToDictionary(i => i.Key, i => i.Value),
                Track = TrackData,
                Realtime = RealtimeData
            };

            // Spectator mode considers the game running as soon as a snapshot exists, skipping the
            // staleness and status checks.
            if (SpectatorMode)
                return true;

            // Detect old data
            if(LastData.Graphics.PacketId != lastPacketId && lastPacketId != null)
            {
                lastPacketIdChange = DateTime.Now;
            }

            lastPacketId = LastData.Graphics.PacketId;

            // The packet ID must have changed within the last 10 seconds; for example an ID frozen
            // for 11 seconds makes the game count as not running.
            res = res && (lastPacketIdChange > DateTime.Now.AddSeconds(-10));

            // A zero graphics status also counts as not running.
            return res && LastData.Graphics.Status != 0;
        }

        /// <summary>
        /// Always reports 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }
    }
}
