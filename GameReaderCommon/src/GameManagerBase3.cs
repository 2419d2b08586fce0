/*
 * Drives a game reader through a timer loop guarded by one lock, and turns each raw frame into a
 * filled StatusData snapshot. Start resets the session, hooks Tick to the loop and opens any
 * recording or replay. Stop disables the loop, then takes the same lock so a Tick in progress
 * finishes first. Each Tick gets a frame, moves NewData to OldData, calls the GD_* channels in
 * Fill, derives values in Compute and raises events in RaiseGameEvents by comparing the two
 * snapshots. Session, lap and pit state lives in private fields and in a GameStatusPersistance
 * that ResetSession replaces.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.Replays;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using WoteverCommon;
using static SimHub.Logging;

namespace GameReaderCommon
{
	/// <summary>
	/// Runs one game reader: each GameLoop tick asks the reader for a raw frame (or takes it from a
	/// replay), fills a new StatusData snapshot from the GD_* channels, computes the derived values,
	/// raises the game events and records the frame when asked. GameData is created with the
	/// manager, so UDP port and install path can be set before Start.
	/// </summary>
	public abstract class GameManagerBase<rawDataType, readerType, serializedType> : IGameManager, IUDPForward, IGameActionsProvider
		where rawDataType : new() where readerType : IDisposable
	{
		protected GameData<rawDataType> data = new GameData<rawDataType>();
		protected readerType datareader;
		protected StatusData<rawDataType> NewData => data.GameNewData;
		protected StatusData<rawDataType> OldData => data.GameOldData;

		readonly GameLoop loop = new GameLoop();
		readonly object sync = new object();
		readonly AlertManager fuelAlert = new AlertManager();
		readonly NoiseBuster speedFilter = new NoiseBuster(), rpmFilter = new NoiseBuster();
		GameStatusPersistance status = new GameStatusPersistance();
		readonly List<string> processNames = new List<string>();
		List<IPEndPoint> forwardTargets = new List<IPEndPoint>();
		string gameName, readerSubCode, replayFolder = "Replays", lastCar, lastTrack;
		int udpPort;
		ReplayModes replayMode;
		JsonStreamerWriter<serializedType> writer;
		IReplayReader<serializedType> replayReader;
		Process gameProcess;
		DateTime processCheck, lastNewLap, pitSince, stintStart;
		bool lapInvalidated, lapHadPit;
		double? lapPosition;

		protected GameManagerBase()
		{
			// Gives GameData a session id, start date and lap id before Start is called and before
			// any frame is read.
			ResetSession();
		}

		#region Reader hooks
		public abstract void Exit();
		public abstract rawDataType GetDataSample();
		protected abstract rawDataType GetNewRawData();
		protected abstract bool IsGameRunning();
		protected abstract bool IsGamePaused();
		protected abstract bool IsGameInMenus();
		public abstract bool IsGameInRace();
		protected abstract void PreParseData();
		protected abstract serializedType Serialize(ref rawDataType value);
		protected abstract rawDataType DeSerialize(ref serializedType value);
		public virtual bool IsSpectating() => false;
		protected virtual NewLapTrigger NewLapTrigger => NewLapTrigger.LapNumber | NewLapTrigger.LapTime;
		/// <summary>
		/// A lap is a test lap when it was invalidated or had a pit stop.
		/// </summary>
		protected virtual bool IsPreviousLapTest() => lapInvalidated || lapHadPit;
		/// <summary>
		/// A new session starts when the session type changes or the completed laps go down.
		/// </summary>
		protected virtual void CheckSessionRestart()
		{
			// The session restarts when CompletedLaps drops, for example from 5 to 0, or when the
			// session type name changes; with no previous frame nothing is compared.
			if (OldData != null && (NewData.CompletedLaps < OldData.CompletedLaps || NewData.SessionTypeName != OldData.SessionTypeName))
				RaiseSessionRestart();
		}
		public virtual MapResolver GetMapResolver() => new MapResolver();
		public virtual double[] ToAbsoluteCoordinates(double[] source) => (data.MapResolver ?? GetMapResolver()).ToAbsoluteCoordinates(source);
		public virtual bool DiscardCurrentMap { set { } }
		public virtual GameCar GetCar(string carCode) => null;
		public virtual GameTrack GetTrack(string trackCode) => null;
		public virtual FeedbackCapabilities GetFeedbackCapabilities() => GD_GetFeedbackCapabilities();
		public virtual IEnumerable<KeyValuePair<string, Action>> GetGameActions() => Enumerable.Empty<KeyValuePair<string, Action>>();
		#endregion

		#region Channels, one StatusDataBase value each
		protected abstract int GD_ABSActive();
		protected abstract int GD_ABSLevel();
		protected abstract double GD_AirTemperature();
		protected abstract TimeSpan GD_AllTimeBest();
		protected abstract TimeSpan GD_BestLapTime();
		protected abstract double GD_Brake();
		protected abstract double? GD_BrakeBias();
		protected abstract double GD_BrakeTemperatureFrontLeft();
		protected abstract double GD_BrakeTemperatureFrontRight();
		protected abstract double GD_BrakeTemperatureRearLeft();
		protected abstract double GD_BrakeTemperatureRearRight();
		protected abstract double[] GD_CarCoordinates();
		protected abstract double GD_CarDamage1();
		protected abstract double GD_CarDamage2();
		protected abstract double GD_CarDamage3();
		protected abstract double GD_CarDamage4();
		protected abstract double GD_CarDamage5();
		protected virtual string GD_CarId() => GD_CarModel();
		protected abstract string GD_CarModel();
		protected abstract double GD_Clutch();
		protected abstract int GD_CompletedLaps();
		protected abstract TimeSpan GD_CurrentLapTime();
		protected abstract int GD_CurrentSectorIndex();
		protected abstract int GD_DRSAvailable();
		protected abstract int GD_DRSEnabled();
		protected abstract double? GD_DeltaToAllTimeBest();
		protected abstract double? GD_DeltaToSessionBest();
		protected virtual double GD_ERSMax() => 0;
		protected virtual double GD_ERSStored() => 0;
		protected abstract int? GD_EngineMap();
		protected abstract double GD_EngineTorque();
		protected virtual double? GD_EstimatedFuelRemaingLaps() => FuelStatisticsProvider?.GetFuelRemainingLaps();
		protected virtual FeedbackData GD_FeedbackData() => new FeedbackData();
		protected virtual FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities();
		protected abstract int GD_Flag_Black();
		protected abstract int GD_Flag_Blue();
		protected abstract int GD_Flag_Checkered();
		protected abstract int GD_Flag_Green();
		protected abstract int GD_Flag_Orange();
		protected abstract int GD_Flag_White();
		protected abstract int GD_Flag_Yellow();
		protected abstract double GD_Fuel();
		protected abstract string GD_Gear();
		protected abstract double GD_Handbrake();
		protected abstract int GD_IsInPit();
		protected abstract int GD_IsInPitLane();
		protected virtual bool GD_IsLapValid() => true;
		protected abstract TimeSpan GD_LastLapTime();
		protected virtual bool GD_MapAllowed() => true;
		protected abstract double GD_MaxFuel();
		protected abstract int GD_MaxGears();
		protected abstract double GD_MaxRpm();
		protected abstract double GD_MaxTurbo();
		protected abstract double GD_OilPressure();
		protected abstract double GD_OilTemperature();
		protected virtual List<Opponent> GD_Opponents() => new List<Opponent>();
		public abstract double GD_OrientationPitch();
		public abstract double GD_OrientationRoll();
		public abstract double GD_OrientationYaw();
		protected abstract int GD_PitLimiterOn();
		protected abstract int GD_Position();
		protected virtual double GD_Redline() => 0;
		protected abstract double GD_RoadTemperature();
		protected abstract double GD_Rpms();
		protected virtual TimeSpan? GD_Sector1Time() => null;
		protected virtual TimeSpan? GD_Sector2Time() => null;
		protected abstract TimeSpan GD_SessionTimeLeft();
		protected abstract string GD_SessionTypeName();
		protected abstract double GD_SpeedKmh();
		public virtual int? GD_SpotterCarLeft() => null;
		public virtual int? GD_SpotterCarRight() => null;
		protected abstract int GD_TCActive();
		protected abstract int GD_TCLevel();
		protected abstract double GD_Throttle();
		protected abstract int GD_TotalLaps();
		protected abstract string GD_TrackConfig();
		protected abstract double GD_TrackLength();
		protected abstract string GD_TrackName();
		protected abstract double GD_Turbo();
		public abstract int GD_TurnIndicatorLeft();
		public abstract int GD_TurnIndicatorRight();
		protected abstract double GD_TyreDirtFrontLeft();
		protected abstract double GD_TyreDirtFrontRight();
		protected abstract double GD_TyreDirtRearLeft();
		protected abstract double GD_TyreDirtRearRight();
		protected abstract double GD_TyrePressureFrontLeft();
		protected abstract double GD_TyrePressureFrontRight();
		protected abstract double GD_TyrePressureRearLeft();
		protected abstract double GD_TyrePressureRearRight();
		protected abstract double GD_TyreTemperatureFrontLeft();
		protected abstract double GD_TyreTemperatureFrontLeftInner();
		protected abstract double GD_TyreTemperatureFrontLeftMiddle();
		protected abstract double GD_TyreTemperatureFrontLeftOuter();
		protected abstract double GD_TyreTemperatureFrontRight();
		protected abstract double GD_TyreTemperatureFrontRightInner();
		protected abstract double GD_TyreTemperatureFrontRightMiddle();
		protected abstract double GD_TyreTemperatureFrontRightOuter();
		protected abstract double GD_TyreTemperatureRearLeft();
		protected abstract double GD_TyreTemperatureRearLeftInner();
		protected abstract double GD_TyreTemperatureRearLeftMiddle();
		protected abstract double GD_TyreTemperatureRearLeftOuter();
		protected abstract double GD_TyreTemperatureRearRight();
		protected abstract double GD_TyreTemperatureRearRightInner();
		protected abstract double GD_TyreTemperatureRearRightMiddle();
		protected abstract double GD_TyreTemperatureRearRightOuter();
		protected abstract double GD_TyreWearFrontLeft();
		protected abstract double GD_TyreWearFrontRight();
		protected abstract double GD_TyreWearRearLeft();
		protected abstract double GD_TyreWearRearRight();
		protected abstract double GD_WaterTemperature();
		#endregion

		#region IGameManager
		public event CarChangedDelegate CarChanged;
		public event DataUpdatedDelegate DataUpdated;
		public event DataSampleChangedDelegate DataSampleChanged;
		public event GameRunningChangedDelegate GameStateChanged;
		public event NewLapDelegate NewLap;
		public event SessionRestartDelegate SessionRestart;
		public event TrackChangedDelegate TrackChanged;
		public event LowFuelLapsAlertDelegate LowFuelLapsAlert;

		public CarManager CarManager { get; } = new CarManager();
		public GameData GameData => data;
		public bool Enabled { get => loop.Enabled; set => loop.Enabled = value; }
		public bool CheckThread() => loop.CheckThread();
		public double UpdateInterval { get => loop.Interval; set => loop.Interval = (int)value; }
		public int ReplayScreenCaptureFPS { get; set; }
		public ITrackStatisticsProvider TrackStatisticsProvider { get; set; }
		public IFuelStatisticsProvider FuelStatisticsProvider { get; set; }
		public string DetectedInstallPath { get; set; }
		public IGameInstallManager InstallManager { get; set; }
		public LocalSpeedUnit LocalSpeedUnit { get; set; }
		public LeaderBoardGapMode LeaderBoardGapMode { get; set; }
		public LocalPressureUnit LocalPressureUnit { get; set; }
		public LocalTemperatureUnit LocalTemperatureUnit { get; set; }
		public LocalFuelUnit LocalFuelUnit { get; set; }
		public double MinimumTyreWear { get; set; }
		public string RequestedReplay { get; set; }
		public uint ReplaySpeed { get; set; } = 1;
		public string GameName() => gameName;
		public void SetReaderSubCode(string code) => readerSubCode = code;
		public void AddProcessNames(string[] names) => processNames.AddRange(names ?? new string[0]);
		public IEnumerable<string> GetProcesseNames() => processNames;
		public object GetRawDataSample() => GetDataSample();
		public void ResetMaxSpeed() => status.MaxSpeed = 0;

		/// <summary>
		/// Also loads the car settings kept for this game.
		/// </summary>
		public void SetGameName(string code)
		{
			// GameData carries the same code, and the replay folder uses it through GameName().
			data.GameName = gameName = code;
			// A null code gives PluginsData/CarSettings.json; Stop writes the list back through
			// CarManager.Save.
			CarManager.Load(Path.Combine("PluginsData", code ?? "", "CarSettings.json"));
		}

		/// <summary>
		/// The current replay file while replaying, otherwise the folder the replays go to (one
		/// subfolder per game).
		/// </summary>
		public string ReplayPath
		{
			// While replaying, the getter returns the requested file, not the folder that the
			// setter stores.
			get => replayMode == ReplayModes.Replay ? RequestedReplay : replayFolder;
			set => replayFolder = value;
		}

		/// <summary>
		/// Takes effect at once while running: Record starts a new file, Replay opens
		/// RequestedReplay, leaving either closes it.
		/// </summary>
		public ReplayModes ReplayMode
		{
			get => replayMode;
			set
			{
				// The lock keeps Tick from reading or writing the old file while it is swapped.
				lock (sync)
				{
					CloseReplay();
					replayMode = value;
					// When the loop is off, Start opens the file instead.
					if (loop.Enabled) OpenReplay();
				}
			}
		}

		public ObservableCollection<ReplayEntry> GetReplays()
		{
			// Replays sit in a subfolder named after the game; a missing folder gives an empty
			// list.
			var folder = Path.Combine(replayFolder, GameName() ?? "");
			if (!Directory.Exists(folder)) return new ObservableCollection<ReplayEntry>();
			// Sidecar .metadata files and .bm files are skipped, and the newest file comes first.
			// A replay without readable metadata is still listed, and its RecordDate falls back to
			// the file's last write time.
			return new ObservableCollection<ReplayEntry>(new DirectoryInfo(folder).GetFiles()
				.Where(f => f.Extension != ".metadata" && f.Extension != ".bm").OrderByDescending(f => f.LastWriteTime)
				.Select(f => new { f, m = (f.FullName + ".metadata").FromJsonFileOrDefault<ReplayMetadata>() })
				.Select(i => new ReplayEntry { Path = i.f.FullName, FileName = i.f.Name, Date = i.f.LastWriteTime.ToString("g"), RecordDate = i.m?.StartDate ?? i.f.LastWriteTime, MetadataFileName = i.f.FullName + ".metadata", Metadata = i.m, Description = i.m?.Description }));
		}

		public ReplayStatus GetReplayStatus() => replayReader?.GetStatus();

		public virtual void Start()
		{
			// The lock keeps Tick out while the session is reset and the replay file is opened.
			lock (sync)
			{
				data.GameName = GameName();
				// The map resolver is fetched once per Start; ToAbsoluteCoordinates builds a fresh
				// one when this is null.
				data.MapResolver = GetMapResolver();
				ResetSession();
				// Tick is attached before the loop is enabled, and OpenReplay runs last, so a
				// ReplayMode set before Start takes effect here.
				loop.Elapsed = (s, e) => Tick();
				loop.Enabled = true;
				OpenReplay();
			}
		}

		/// <summary>
		/// Stops the loop, waits for a running update, closes the recording or replay, then lets the
		/// reader stop in Exit.
		/// </summary>
		public void Stop()
		{
			// Disabling the loop before taking the lock stops new ticks, and the lock then waits
			// for any Tick already inside, so CloseReplay does not close the writer during a
			// write.
			loop.Enabled = false;
			lock (sync)
			{
				CloseReplay();
				CarManager.Save();
			}
			// Exit runs outside the lock; any exception it throws is logged and not rethrown.
			SecureDo(Exit);
		}
		#endregion

		#region UDP
		/// <summary>
		/// Setting the port replaces the reader with the one the game's GetNewReader builds for it
		/// and carries the forward targets over.
		/// </summary>
		public virtual int UDPPort
		{
			get => udpPort;
			set
			{
				// Read before the reader is disposed, because the getter prefers the reader's own
				// list.
				var targets = UDPForwardTargets;
				if (datareader != null) datareader.Dispose();
				udpPort = value;
				// The cast needs the concrete manager to implement IUDPGame; the public
				// GetNewReader of this class throws NotSupportedException.
				datareader = (readerType)((IUDPGame)this).GetNewReader(value);
				UDPForwardTargets = targets;
			}
		}

		public IDisposable GetNewReader(int port) => throw new NotSupportedException(GetType().Name + " has no UDP reader");

		public virtual List<IPEndPoint> UDPForwardTargets
		{
			// A reader that forwards UDP supplies the list; otherwise the list kept here is
			// returned, which starts empty.
			get => (datareader as IUDPForward)?.UDPForwardTargets ?? forwardTargets;
			set
			{
				// Null becomes an empty list, so the fallback list is never null.
				forwardTargets = value ?? new List<IPEndPoint>();
				if (datareader is IUDPForward forward) forward.UDPForwardTargets = forwardTargets;
			}
		}
		#endregion

		#region Helpers for readers
		protected TimeSpan TimeSpanFromSeconds(double seconds, TimeSpan? defaultValue = null) => TimeSpanFromMilliseconds(seconds * 1000, defaultValue);

		/// <summary>
		/// NaN, infinite, negative or too large values give defaultValue, or zero.
		/// </summary>
		protected TimeSpan TimeSpanFromMilliseconds(double milliseconds, TimeSpan? defaultValue = null) =>
			double.IsNaN(milliseconds) || milliseconds < 0 || milliseconds >= TimeSpan.MaxValue.TotalMilliseconds ? defaultValue ?? TimeSpan.Zero : TimeSpan.FromMilliseconds(milliseconds);

		/// <summary>
		/// First running process named in GetProcesseNames, looked up at most once a second.
		/// </summary>
		protected Process GetGameProcess()
		{
			// Processes are enumerated at most once a second; between checks the cached Process,
			// possibly null, is returned unchanged.
			if ((DateTime.Now - processCheck).TotalSeconds >= 1)
			{
				processCheck = DateTime.Now;
				// Names are tried in the order AddProcessNames added them, and the first process
				// found for the first name that has one is used.
				gameProcess = processNames.SelectMany(Process.GetProcessesByName).FirstOrDefault();
			}
			return gameProcess;
		}

		protected void RaiseDataSampleChanged(object sample) => DataSampleChanged?.Invoke(this, sample);

		protected void RaiseSessionRestart()
		{
			// State is reset before the event, so handlers already see the new SessionId in
			// GameData.
			ResetSession();
			SessionRestart?.Invoke(this);
		}

		protected void ResetLapInvalidatedStatus() => lapInvalidated = false;

		protected void SecureDo(Action action)
		{
			// Exceptions are logged with their stack trace and swallowed.
			try { action(); }
			catch (Exception e) { Current.Error(e.ToString()); }
		}
		#endregion

		void ResetSession()
		{
			// A new GameStatusPersistance clears max speed, the fuel snapshot, sector times and
			// tyre wear history; its ids are then copied into GameData.
			status = new GameStatusPersistance();
			data.SessionId = status.SessionId;
			data.SessionStartDate = status.SessionStartDate;
			data.LapId = status.LapId;
			// The stint clock and both test-lap flags restart with the session.
			stintStart = DateTime.Now;
			lapInvalidated = lapHadPit = false;
		}

		void OpenReplay()
		{
			try
			{
				// Record creates the game subfolder and a new file named from the local start
				// time, to the second.
				if (replayMode == ReplayModes.Record)
				{
					var folder = Path.Combine(replayFolder, GameName() ?? "");
					Directory.CreateDirectory(folder);
					writer = new JsonStreamerWriter<serializedType>(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".replay"));
				}
				else if (replayMode == ReplayModes.Replay)
					replayReader = ReaderFactory.GetReader<serializedType>(RequestedReplay);
			}
			catch (Exception e)
			{
				Current.Error("Replay " + replayMode + " failed: " + e);
			}
		}

		void CloseReplay()
		{
			// Metadata is written only when the writer has stored a frame (WriteStart is set); car
			// and track are the last ones RaiseGameEvents saw.
			if (writer != null && writer.WriteStart != null)
			{
				writer.Close();
				new ReplayMetadata { StartDate = writer.WriteStart.Value, EndDate = writer.LastWrite, CarModel = lastCar, TrackName = lastTrack }.ToJsonFile(writer.FileName + ".metadata");
			}
			replayReader?.Close();
			// Both are cleared so Tick stops writing and reading at once.
			writer = null;
			replayReader = null;
		}

		/// <summary>
		/// One update: the order below is the one the readers rely on (IsGameRunning first, then
		/// the new frame, PreParseData, the states, the channels, the events).
		/// </summary>
		void Tick()
		{
			lock (sync)
			{
				// One timestamp is used for both FrameTime and PacketTime, so the time deltas in
				// Compute run from tick to tick.
				var now = DateTime.Now;
				data.FrameTime = now;
				var raw = default(rawDataType);
				bool running = false;
				data.GameReplay = replayMode == ReplayModes.Replay;
				if (data.GameReplay)
				{
					// ReplaySpeed frames are read per tick, at least one, for example 4 at speed
					// 4. Only the last frame read is used, and running is the result of the last
					// Read. With no replay reader the loop does not run and the game counts as
					// stopped.
					for (uint i = 0; i < Math.Max(1, ReplaySpeed) && replayReader != null; i++)
						running = replayReader.Read();
					if (running) { var stored = replayReader.Data; raw = DeSerialize(ref stored); }
				}
				else if (running = IsGameRunning())
				{
					// GetNewRawData is called only after IsGameRunning returns true; a null frame
					// counts as the game not running.
					raw = GetNewRawData();
					running = raw != null;
				}

				// When the running state changes, stopping clears both snapshots, so after the
				// next start OldData is null and Compute sees zero elapsed time; starting begins a
				// new session.
				if (running != data.GameRunning)
				{
					data.GameRunning = running;
					if (!running) data.OldData = data.NewData = null;
					else ResetSession();
					GameStateChanged?.Invoke(running, this);
				}

				if (running)
				{
					// The previous snapshot becomes OldData before the new one is created; the
					// derived values and events compare these two.
					data.OldData = data.NewData;
					data.NewData = new StatusData<rawDataType>(true) { Raw = raw, PacketTime = now };
					// PreParseData runs once NewData holds the raw frame and before any channel is
					// read.
					PreParseData();
					// During a replay, paused and in-menu are false and in-race is true, without
					// asking the reader.
					data.GamePaused = !data.GameReplay && IsGamePaused();
					data.GameInMenu = !data.GameReplay && IsGameInMenus();
					data.IsGameInRace = data.GameReplay || IsGameInRace();
					NewData.Spectating = IsSpectating();
					Fill(NewData);
					Compute(NewData, OldData);
					RaiseGameEvents(NewData, OldData);
					// The raw frame of this tick is recorded after the events have been raised.
					if (writer != null) writer.Write(Serialize(ref raw));
				}
				// Raised on every tick, also when no game is running.
				DataUpdated?.Invoke(data, this);
			}
		}

		double Temperature(double celsius) => LocalTemperatureUnit == LocalTemperatureUnit.Fahrenheit ? celsius * 1.8 + 32 : LocalTemperatureUnit == LocalTemperatureUnit.Kelvin ? celsius + 273.15 : celsius;
		double Pressure(double psi) => LocalPressureUnit == LocalPressureUnit.Kpa ? psi * 6.89476 : LocalPressureUnit == LocalPressureUnit.Bar ? psi * 0.0689476 : psi;
		double Speed(double kmh) => LocalSpeedUnit == LocalSpeedUnit.Mph ? kmh * 0.621371 : kmh;

		/// <summary>
		/// Every channel into its StatusDataBase value, in the local units; feedback data last, as
		/// readers read the speed filled here.
		/// </summary>
		void Fill(StatusData<rawDataType> d)
		{
			d.SpeedKmh = GD_SpeedKmh(); d.Rpms = GD_Rpms(); d.MaxRpm = GD_MaxRpm(); d.Gear = GD_Gear(); d.CarSettings_MaxGears = GD_MaxGears();
			d.Throttle = GD_Throttle(); d.Brake = GD_Brake(); d.Clutch = GD_Clutch(); d.Handbrake = GD_Handbrake(); d.BrakeBias = GD_BrakeBias() ?? 0;
			d.CarModel = GD_CarModel(); d.CarId = GD_CarId(); d.TrackName = GD_TrackName(); d.TrackConfig = GD_TrackConfig(); d.TrackLength = GD_TrackLength();
			// The SessionTypeName and CompletedLaps read here are what CheckSessionRestart
			// compares.
			d.SessionTypeName = GD_SessionTypeName(); d.SessionTimeLeft = GD_SessionTimeLeft(); d.Position = GD_Position(); d.TotalLaps = GD_TotalLaps(); d.CompletedLaps = GD_CompletedLaps();
			d.CurrentLapTime = GD_CurrentLapTime(); d.LastLapTime = GD_LastLapTime(); d.BestLapTime = GD_BestLapTime(); d.AllTimeBest = GD_AllTimeBest();
			d.DeltaToAllTimeBest = GD_DeltaToAllTimeBest(); d.DeltaToSessionBest = GD_DeltaToSessionBest(); d.CurrentSectorIndex = GD_CurrentSectorIndex(); d.Sector1Time = GD_Sector1Time(); d.Sector2Time = GD_Sector2Time();
			// Fuel stays in the game's own unit here; Compute derives Fuel and FuelPercent from
			// FuelRaw.
			d.FuelRaw = GD_Fuel(); d.MaxFuel = GD_MaxFuel(); d.Turbo = GD_Turbo(); d.MaxTurbo = GD_MaxTurbo(); d.EngineTorque = GD_EngineTorque(); d.EngineMap = GD_EngineMap() ?? 0;
			// The default GD_EstimatedFuelRemaingLaps asks FuelStatisticsProvider and gives null
			// when none is set; the low fuel alert depends on this value.
			d.ERSMax = GD_ERSMax(); d.ERSStored = GD_ERSStored(); d.Redline = GD_Redline(); d.MapAllowed = GD_MapAllowed(); d.EstimatedFuelRemaingLaps = GD_EstimatedFuelRemaingLaps();
			d.ABSActive = GD_ABSActive(); d.ABSLevel = GD_ABSLevel(); d.TCActive = GD_TCActive(); d.TCLevel = GD_TCLevel(); d.DRSAvailable = GD_DRSAvailable(); d.DRSEnabled = GD_DRSEnabled();
			d.PitLimiterOn = GD_PitLimiterOn(); d.IsInPit = GD_IsInPit(); d.IsInPitLane = GD_IsInPitLane(); d.TurnIndicatorLeft = GD_TurnIndicatorLeft(); d.TurnIndicatorRight = GD_TurnIndicatorRight();
			d.Flag_Black = GD_Flag_Black(); d.Flag_Blue = GD_Flag_Blue(); d.Flag_Checkered = GD_Flag_Checkered(); d.Flag_Green = GD_Flag_Green(); d.Flag_Orange = GD_Flag_Orange(); d.Flag_White = GD_Flag_White(); d.Flag_Yellow = GD_Flag_Yellow();
			d.CarDamage1 = GD_CarDamage1(); d.CarDamage2 = GD_CarDamage2(); d.CarDamage3 = GD_CarDamage3(); d.CarDamage4 = GD_CarDamage4(); d.CarDamage5 = GD_CarDamage5();
			// Temperatures convert from Celsius: 20 gives 68 in Fahrenheit, 293.15 in Kelvin, and
			// 20 in any other unit.
			d.AirTemperature = Temperature(GD_AirTemperature()); d.RoadTemperature = Temperature(GD_RoadTemperature()); d.OilTemperature = Temperature(GD_OilTemperature()); d.WaterTemperature = Temperature(GD_WaterTemperature());
			// Pressures convert from psi: 30 gives about 206.8 kPa or 2.07 bar, and 30 in any
			// other unit.
			d.OilPressure = Pressure(GD_OilPressure());
			d.BrakeTemperatureFrontLeft = Temperature(GD_BrakeTemperatureFrontLeft()); d.BrakeTemperatureFrontRight = Temperature(GD_BrakeTemperatureFrontRight()); d.BrakeTemperatureRearLeft = Temperature(GD_BrakeTemperatureRearLeft()); d.BrakeTemperatureRearRight = Temperature(GD_BrakeTemperatureRearRight());
			d.TyreTemperatureFrontLeft = Temperature(GD_TyreTemperatureFrontLeft()); d.TyreTemperatureFrontRight = Temperature(GD_TyreTemperatureFrontRight()); d.TyreTemperatureRearLeft = Temperature(GD_TyreTemperatureRearLeft()); d.TyreTemperatureRearRight = Temperature(GD_TyreTemperatureRearRight());
			d.TyreTemperatureFrontLeftInner = Temperature(GD_TyreTemperatureFrontLeftInner()); d.TyreTemperatureFrontLeftMiddle = Temperature(GD_TyreTemperatureFrontLeftMiddle()); d.TyreTemperatureFrontLeftOuter = Temperature(GD_TyreTemperatureFrontLeftOuter());
			d.TyreTemperatureFrontRightInner = Temperature(GD_TyreTemperatureFrontRightInner()); d.TyreTemperatureFrontRightMiddle = Temperature(GD_TyreTemperatureFrontRightMiddle()); d.TyreTemperatureFrontRightOuter = Temperature(GD_TyreTemperatureFrontRightOuter());
			d.TyreTemperatureRearLeftInner = Temperature(GD_TyreTemperatureRearLeftInner()); d.TyreTemperatureRearLeftMiddle = Temperature(GD_TyreTemperatureRearLeftMiddle()); d.TyreTemperatureRearLeftOuter = Temperature(GD_TyreTemperatureRearLeftOuter());
			d.TyreTemperatureRearRightInner = Temperature(GD_TyreTemperatureRearRightInner()); d.TyreTemperatureRearRightMiddle = Temperature(GD_TyreTemperatureRearRightMiddle()); d.TyreTemperatureRearRightOuter = Temperature(GD_TyreTemperatureRearRightOuter());
			d.TyrePressureFrontLeft = Pressure(GD_TyrePressureFrontLeft()); d.TyrePressureFrontRight = Pressure(GD_TyrePressureFrontRight()); d.TyrePressureRearLeft = Pressure(GD_TyrePressureRearLeft()); d.TyrePressureRearRight = Pressure(GD_TyrePressureRearRight());
			// Tyre wear and dirt are stored without conversion.
			d.TyreWearFrontLeft = GD_TyreWearFrontLeft(); d.TyreWearFrontRight = GD_TyreWearFrontRight(); d.TyreWearRearLeft = GD_TyreWearRearLeft(); d.TyreWearRearRight = GD_TyreWearRearRight();
			d.TyreDirtFrontLeft = GD_TyreDirtFrontLeft(); d.TyreDirtFrontRight = GD_TyreDirtFrontRight(); d.TyreDirtRearLeft = GD_TyreDirtRearLeft(); d.TyreDirtRearRight = GD_TyreDirtRearRight();
			// The world yaw gets the same value as the yaw.
			d.OrientationPitch = GD_OrientationPitch(); d.OrientationRoll = GD_OrientationRoll(); d.OrientationYawWorld = d.OrientationYaw = GD_OrientationYaw();
			// A null spotter value becomes 0.
			d.SpotterCarLeft = GD_SpotterCarLeft() ?? 0; d.SpotterCarRight = GD_SpotterCarRight() ?? 0;
			var coordinates = GD_CarCoordinates();
			// A null coordinate array leaves the snapshot's default in place.
			if (coordinates != null) d.CarCoordinates = coordinates;
			// A null opponent list becomes empty, so the queries over opponents in Compute can
			// run.
			d.Opponents = GD_Opponents() ?? new List<Opponent>();
			var lapValid = GD_IsLapValid();
			// lapInvalidated is sticky: one invalid frame marks the rest of the lap invalid until
			// a new lap, ResetLapInvalidatedStatus or a session reset clears it.
			lapInvalidated |= !lapValid;
			d.IsLapValid = !lapInvalidated;
			// A null result becomes a new FeedbackData, which Compute then fills with the common
			// values.
			d.FeedbackData = GD_FeedbackData() ?? new FeedbackData();
		}

		/// <summary>
		/// Values worked out from the channels: units, car settings, aggregates, sectors, pits,
		/// distances, opponents and the common feedback values.
		/// </summary>
		void Compute(StatusData<rawDataType> d, StatusData<rawDataType> o)
		{
			// Seconds since the previous frame, 0 on the first frame, which keeps odometer growth,
			// acceleration and yaw rate at 0.
			var seconds = o == null ? 0 : (d.PacketTime - o.PacketTime).TotalSeconds;
			d.SpeedMph = d.SpeedKmh * 0.621371; d.SpeedLocal = Speed(d.SpeedKmh); d.SpeedLocalUnit = LocalSpeedUnit.ToString();
			// The NoiseBuster filters take UpdateInterval; ResetSession does not reset them.
			d.FilteredSpeedKmh = speedFilter.GetValue(d.SpeedKmh, UpdateInterval); d.FilteredSpeedMph = d.FilteredSpeedKmh * 0.621371; d.FilteredSpeedLocal = Speed(d.FilteredSpeedKmh); d.FilteredRpms = rpmFilter.GetValue(d.Rpms, UpdateInterval);
			// Max speed lives in status, so it resets with the session or through ResetMaxSpeed.
			status.MaxSpeed = Math.Max(status.MaxSpeed, d.SpeedKmh);
			d.MaxSpeedKmh = status.MaxSpeed; d.MaxSpeedMph = status.MaxSpeed * 0.621371; d.MaxSpeedLocal = Speed(status.MaxSpeed);
			d.TemperatureUnit = LocalTemperatureUnit.ToString(); d.TyrePressureUnit = d.OilPressureUnit = LocalPressureUnit.ToString(); d.FuelUnit = LocalFuelUnit.ToString();
			d.ReplayMode = replayMode.ToString();

			// Car settings: the game's values unless the user overrides them.
			var car = CarManager.SelectCar(d.CarModel);
			// SelectCar adds an unknown model the first time it is seen, and returns null for an
			// empty model.
			if (car != null)
			{
				// Without a user override, the car takes the game's max rpm; when the game gives
				// none, it keeps the highest rpm seen, so readings of 7200 and then 7500 leave
				// 7500.
				if (!car.OverrideMaxRpm) car.MaxRpm = d.MaxRpm > 0 ? d.MaxRpm : Math.Max(car.MaxRpm, d.Rpms);
				if (!car.OverrideMaxFuel) car.MaxFuel = d.MaxFuel;
				car.GameRedline = d.Redline;
				// MaxGears only grows.
				car.MaxGears = Math.Max(car.MaxGears, d.CarSettings_MaxGears);
			}
			// The forced max rpm comes first, then the car's value, then the game's; d.MaxRpm is
			// overwritten with the result.
			d.CarSettings_MaxRPM = d.MaxRpm = car == null ? d.MaxRpm : car.UseForcedMaxRpm ? car.ForcedMaxRpm : car.MaxRpm;
			d.CarSettings_MaxFUEL = car?.MaxFuel ?? d.MaxFuel;
			// The redline is the user override if set, otherwise the game's redline when positive,
			// otherwise the max rpm chosen above.
			d.CarSettings_RedLineRPM = car != null && car.OverrideRedline ? car.Redline : d.Redline > 0 ? d.Redline : d.MaxRpm;
			d.CarSettings_MinimumShownRPM = car != null && car.OverrideMinimumDisplayedRPM ? car.MinimumDisplayedRPM : 0;
			var shown = d.CarSettings_MaxRPM - d.CarSettings_MinimumShownRPM;
			// The percent is measured between the minimum shown rpm and max rpm and clamped to
			// 0–100: with a minimum of 2000, a max of 8000 and 5000 rpm, 3000/6000 gives 50. The
			// redline percent below is not clamped.
			d.CarSettings_CurrentDisplayedRPMPercent = shown > 0 ? Math.Max(0, Math.Min(100, (d.Rpms - d.CarSettings_MinimumShownRPM) / shown * 100)) : 0;
			d.CarSettings_RedLineDisplayedPercent = shown > 0 ? (d.CarSettings_RedLineRPM - d.CarSettings_MinimumShownRPM) / shown * 100 : 0;
			d.CarSettings_RPMRedLineReached = d.CarSettings_RedLineRPM > 0 && d.Rpms >= d.CarSettings_RedLineRPM ? 1 : 0;

			// FuelPercent uses the car's max fuel and is 0 when that is 0.
			d.FuelPercent = d.CarSettings_MaxFUEL > 0 ? d.FuelRaw / d.CarSettings_MaxFUEL * 100 : 0;
			// Gallons divides litres by 3.78541; any other unit keeps the raw value.
			d.Fuel = LocalFuelUnit == LocalFuelUnit.Gallons ? d.FuelRaw / 3.78541 : d.FuelRaw;
			d.TurboPercent = d.MaxTurbo > 0 ? d.Turbo / d.MaxTurbo * 100 : 0;
			d.ERSPercent = d.ERSMax > 0 ? d.ERSStored / d.ERSMax * 100 : 0;
			// CurrentLap counts from 1.
			d.CurrentLap = d.CompletedLaps + 1;
			// RemainingLaps is 0 when the session has no lap count.
			d.RemainingLaps = d.TotalLaps > 0 ? Math.Max(0, d.TotalLaps - d.CompletedLaps) : 0;

			double[] brakes = { d.BrakeTemperatureFrontLeft, d.BrakeTemperatureFrontRight, d.BrakeTemperatureRearLeft, d.BrakeTemperatureRearRight };
			double[] damages = { d.CarDamage1, d.CarDamage2, d.CarDamage3, d.CarDamage4, d.CarDamage5 };
			double[] dirt = { d.TyreDirtFrontLeft, d.TyreDirtFrontRight, d.TyreDirtRearLeft, d.TyreDirtRearRight };
			double[] tyres = { d.TyreTemperatureFrontLeft, d.TyreTemperatureFrontRight, d.TyreTemperatureRearLeft, d.TyreTemperatureRearRight };
			double[] wear = { d.TyreWearFrontLeft, d.TyreWearFrontRight, d.TyreWearRearLeft, d.TyreWearRearRight };
			// Each aggregate covers four corners, or five damage values, so no array is empty.
			d.BrakesTemperatureAvg = brakes.Average(); d.BrakesTemperatureMin = brakes.Min(); d.BrakesTemperatureMax = brakes.Max();
			d.CarDamagesAvg = damages.Average(); d.CarDamagesMin = damages.Min(); d.CarDamagesMax = damages.Max();
			d.TyresDirtyLevelAvg = dirt.Average(); d.TyresDirtyLevelMin = dirt.Min(); d.TyresDirtyLevelMax = dirt.Max();
			d.TyresTemperatureAvg = tyres.Average(); d.TyresTemperatureMin = tyres.Min(); d.TyresTemperatureMax = tyres.Max();
			d.TyresWearAvg = wear.Average(); d.TyresWearMin = wear.Min(); d.TyresWearMax = wear.Max();

			// Pit stop time, and the distances of the session and of the stint since the last stop.
			if (d.IsInPit > 0 && (o == null || o.IsInPit == 0)) pitSince = d.PacketTime;
			// pitSince is set on the first frame in the pit, which includes the first frame of a
			// run; IsInPitSince counts from that moment.
			if (d.IsInPit > 0) d.IsInPitSince = (d.PacketTime - pitSince).TotalSeconds;
			// On the first frame out of the pit, the last stop takes the time shown on the frame
			// before; otherwise the value carries over, and it is 0 on the first frame.
			d.LastPitStopDuration = d.IsInPit == 0 && o?.IsInPit > 0 ? o.IsInPitSince : o?.LastPitStopDuration ?? 0;
			// A pit or pit lane visit anywhere in the lap makes it a test lap.
			lapHadPit |= d.IsInPit > 0 || d.IsInPitLane > 0;
			// Distance in km is speed times time: 180 km/h over 0.1 s adds 0.005 km.
			d.SessionOdo = (o?.SessionOdo ?? 0) + d.SpeedKmh * seconds / 3600;
			// The stint odometer stays at 0 while in the pit.
			d.StintOdo = d.IsInPit > 0 ? 0 : (o?.StintOdo ?? 0) + d.SpeedKmh * seconds / 3600;
			// The local-unit odometers use the same km-to-mile factor as Speed.
			d.SessionOdoLocalUnit = Speed(d.SessionOdo); d.StintOdoLocalUnit = Speed(d.StintOdo);
			// A fuel and distance snapshot is taken on the first frame of a session and whenever
			// fuel rises, for example after refuelling.
			if (status.Fuel_Snaptime == default(DateTime) || d.FuelRaw > status.Fuel_SnapValue) { status.Fuel_SnapValue = d.FuelRaw; status.Fuel_Snaptime = d.PacketTime; status.Fuel_SnapPosition = new[] { d.SessionOdo }; }
			else if ((d.PacketTime - status.Fuel_Snaptime).TotalSeconds >= 1)
			{
				// At least one second after the snapshot, litres used per km driven give L/100 km:
				// 0.5 L over 2 km gives 25, and a new snapshot begins. No distance gives 0.
				var km = d.SessionOdo - status.Fuel_SnapPosition[0];
				d.InstantConsumption_L100KM = km > 0 ? (status.Fuel_SnapValue - d.FuelRaw) / km * 100 : 0;
				status.Fuel_SnapValue = d.FuelRaw; status.Fuel_Snaptime = d.PacketTime; status.Fuel_SnapPosition = new[] { d.SessionOdo };
			}
			else d.InstantConsumption_L100KM = o?.InstantConsumption_L100KM ?? 0;
			// Between snapshots the previous value is kept. UK MPG is 282.481 divided by L/100 km,
			// so 25 gives about 11.3.
			d.InstantConsumption_MPG_UK = d.InstantConsumption_L100KM > 0 ? 282.481 / d.InstantConsumption_L100KM : 0;
			d.InstantConsumption_MPG_US = d.InstantConsumption_L100KM > 0 ? 235.215 / d.InstantConsumption_L100KM : 0;
			// Longitudinal g comes from the change in speed: 100 to 110 km/h in 0.5 s gives 10 /
			// 3.6 / 0.5 / 9.81, about 0.57 g.
			d.GlobalAccelerationG = seconds > 0 ? (d.SpeedKmh - o.SpeedKmh) / 3.6 / seconds / 9.81 : 0;

			// Sector times and last-lap wear come from status, which RaiseGameEvents updates after
			// Compute, so a finished lap's values appear in the snapshot of the next tick.
			d.Sector1LastLapTime = status.LastLapSector1; d.Sector2LastLapTime = status.LastLapSector2; d.Sector3LastLapTime = status.LastLapSector3;
			d.Sector1BestLapTime = status.BestLapSector1; d.Sector2BestLapTime = status.BestLapSector2; d.Sector3BestLapTime = status.BestLapSector3;
			d.Sector1BestTime = status.BestSector1; d.Sector2BestTime = status.BestSector2; d.Sector3BestTime = status.BestSector3;
			d.LastLapTyreWearFrontLeft = status.LastLapTyreWearFrontLeft; d.LastLapTyreWearFrontRight = status.LastLapTyreWearFrontRight;
			d.LastLapTyreWearRearLeft = status.LastLapTyreWearRearLeft; d.LastLapTyreWearRearRight = status.LastLapTyreWearRearRight;
			d.SelfsplitDelta = status.SelfSplitDelta; d.BestSplitDelta = status.BestSplitDelta;
			// One flag name is chosen by priority, and none gives an empty string.
			d.Flag_Name = d.Flag_Checkered > 0 ? "Checkered" : d.Flag_Black > 0 ? "Black" : d.Flag_Yellow > 0 ? "Yellow" : d.Flag_Blue > 0 ? "Blue" : d.Flag_White > 0 ? "White" : d.Flag_Orange > 0 ? "Orange" : d.Flag_Green > 0 ? "Green" : "";

			// Opponents: the player's name and class, the class lists and who is ahead and behind on track.
			var player = d.Opponents.FirstOrDefault(i => i.IsPlayer);
			// With no player entry, name and class are null.
			d.PlayerName = player?.Name; d.CarClass = player?.CarClass;
			// Counts distinct non-null names, so duplicate and unnamed entries are not counted.
			d.OpponentsCount = d.Opponents.Where(i => i.Name != null).Select(i => i.Name).Distinct().Count();
			// When the player's class is null, opponents whose class is null count as the same
			// class.
			d.OpponentsPlayerClass = d.Opponents.Where(i => i.CarClass == d.CarClass).ToList();
			d.PlayerClassOpponentsCount = d.OpponentsPlayerClass.Where(i => i.Name != null).Select(i => i.Name).Distinct().Count();
			// The gap is the opponent's track position minus the player's, wrapped into [0, 1).
			// With the player at 0.95, an opponent at 0.05 gives 0.1, ahead, and one at 0.90 gives
			// 0.95, behind. With no player, the player's position counts as 0.
			var others = d.Opponents.Where(i => !i.IsPlayer).Select(i => new { i, gap = ((i.TrackPositionPercent - (player?.TrackPositionPercent ?? 0)) % 1 + 1) % 1 }).ToList();
			// Ahead covers gaps up to half a lap, nearest first; behind covers larger gaps, where
			// the largest gap is the nearest car. A gap of exactly 0 is in neither list.
			d.OpponentsAheadOnTrack = others.Where(i => i.gap > 0 && i.gap <= 0.5).OrderBy(i => i.gap).Select(i => i.i).ToList();
			d.OpponentsBehindOnTrack = others.Where(i => i.gap > 0.5).OrderByDescending(i => i.gap).Select(i => i.i).ToList();
			d.OpponentsAheadOnTrackPlayerClass = d.OpponentsAheadOnTrack.Where(i => i.CarClass == d.CarClass).ToList();
			d.OpponentsBehindOnTrackPlayerClass = d.OpponentsBehindOnTrack.Where(i => i.CarClass == d.CarClass).ToList();
			d.BestLapOpponent = d.Opponents.Where(i => i.BestLapTime > TimeSpan.Zero).OrderBy(i => i.BestLapTime).FirstOrDefault() ?? d.BestLapOpponent;

			var fb = d.FeedbackData;
			fb.Speed = d.SpeedKmh; fb.Brake = d.Brake; fb.RPMPercent = d.CarSettings_CurrentDisplayedRPMPercent;
			// Reverse maps to -1, and neutral or any other non-number maps to 0.
			fb.Gear = d.Gear == "R" ? -1 : int.TryParse(d.Gear, out var gear) ? gear : 0;
			fb.OrientationPitch = d.OrientationPitch; fb.OrientationRoll = d.OrientationRoll; fb.OrientationYaw = d.OrientationYaw;
			// Yaw rate per second uses AnglesDifference between the two frames' yaws, and is 0 on
			// the first frame.
			fb.OrientationYawChangePerSecond = seconds > 0 ? GeometryUtilities.AnglesDifference(o.OrientationYaw, d.OrientationYaw) / seconds : 0;
			// A reader's own TC and ABS feedback values win; the status value only replaces a 0.
			if (fb.TCActive == 0) fb.TCActive = d.TCActive;
			if (fb.ABSActive == 0) fb.ABSActive = d.ABSActive;
		}

		double? LapPosition(StatusDataBase d) => NewLapTrigger.HasFlag(NewLapTrigger.CustomLine)
			? TrackStatisticsProvider?.GetTrackPositionPercent(d.CarCoordinates)
			: d.Opponents.FirstOrDefault(i => i.IsPlayer)?.TrackPositionPercent;

		/// <summary>
		/// Car, track, session, new lap (by the reader's NewLapTrigger) and low fuel events.
		/// </summary>
		void RaiseGameEvents(StatusData<rawDataType> d, StatusData<rawDataType> o)
		{
			// lastCar starts null, so the first frame that has a model raises CarChanged; lastCar
			// and lastTrack also go into the replay metadata.
			if (d.CarModel != lastCar) { lastCar = d.CarModel; CarChanged?.Invoke(lastCar, this); }
			if (d.TrackCode != lastTrack) { lastTrack = d.TrackCode; TrackChanged?.Invoke(lastTrack, this); }
			// Runs before the lap check, so a restart resets status before a new lap is looked
			// for.
			CheckSessionRestart();

			var trigger = NewLapTrigger;
			// A track position is needed only for LapDistance or CustomLine. LapPosition takes it
			// from the track statistics provider for CustomLine, otherwise from the player's
			// opponent entry.
			var position = trigger.HasFlag(NewLapTrigger.LapDistance) || trigger.HasFlag(NewLapTrigger.CustomLine) ? LapPosition(d) : null;
			// A new lap needs a previous frame and more than 3 s since the last new lap. The
			// lap-time test needs a drop of more than 1 s, for example 92.0 to 0.5. The position
			// test needs a move from above 0.9 to below 0.1, and is false while either position is
			// null.
			var newLap = o != null && (d.PacketTime - lastNewLap).TotalSeconds > 3 && (
				trigger.HasFlag(NewLapTrigger.LapNumber) && d.CompletedLaps > o.CompletedLaps
				|| trigger.HasFlag(NewLapTrigger.LapTime) && d.CurrentLapTime.TotalSeconds + 1 < o.CurrentLapTime.TotalSeconds
				|| lapPosition > 0.9 && position < 0.1);
			// Stored on every frame, so the next frame compares against it.
			lapPosition = position;
			if (newLap)
			{
				lastNewLap = d.PacketTime;
				// Sectors are stored only when the splits are in order and the lap time exceeds
				// the second split: splits of 30 s and 65 s with a 100 s lap give sectors of 30,
				// 35 and 35.
				if (o.Sector1Time > TimeSpan.Zero && o.Sector2Time > o.Sector1Time && d.LastLapTime > o.Sector2Time)
				{
					status.LastLapSector1 = o.Sector1Time; status.LastLapSector2 = o.Sector2Time - o.Sector1Time; status.LastLapSector3 = d.LastLapTime - o.Sector2Time;
					// The best lap's sectors are replaced when this lap matches or beats the best
					// lap time, or when none are stored yet.
					if (d.LastLapTime <= d.BestLapTime || status.BestLapSector1 == null) { status.BestLapSector1 = status.LastLapSector1; status.BestLapSector2 = status.LastLapSector2; status.BestLapSector3 = status.LastLapSector3; }
					// Min keeps the smaller of two times and treats a null first value as no time
					// yet.
					status.BestSector1 = Min(status.BestSector1, status.LastLapSector1); status.BestSector2 = Min(status.BestSector2, status.LastLapSector2); status.BestSector3 = Min(status.BestSector3, status.LastLapSector3);
				}
				// Per-lap wear is the absolute change since the value stored at the previous new
				// lap; the first lap of a session compares with the value after reset.
				status.LastLapTyreWearFrontLeft = Math.Abs(d.TyreWearFrontLeft - status.LastLapTyreWearFrontLeft2); status.LastLapTyreWearFrontLeft2 = d.TyreWearFrontLeft;
				status.LastLapTyreWearFrontRight = Math.Abs(d.TyreWearFrontRight - status.LastLapTyreWearFrontRight2); status.LastLapTyreWearFrontRight2 = d.TyreWearFrontRight;
				status.LastLapTyreWearRearLeft = Math.Abs(d.TyreWearRearLeft - status.LastLapTyreWearRearLeft2); status.LastLapTyreWearRearLeft2 = d.TyreWearRearLeft;
				status.LastLapTyreWearRearRight = Math.Abs(d.TyreWearRearRight - status.LastLapTyreWearRearRight2); status.LastLapTyreWearRearRight2 = d.TyreWearRearRight;
				// The test flag is read before the lap state is cleared below.
				NewLap?.Invoke(d.CompletedLaps, IsPreviousLapTest(), this);
				lapInvalidated = false;
				// A lap that starts in the pit or pit lane is already a test lap.
				lapHadPit = d.IsInPit > 0 || d.IsInPitLane > 0;
				// Each lap gets a new id in both status and GameData.
				data.LapId = status.LapId = Guid.NewGuid();
			}

			// A null estimate compares false, so without an estimate the alert is not active.
			var low = CarManager.FuelAlertEnabled && data.IsGameInRace && d.EstimatedFuelRemaingLaps < CarManager.FuelAlertLaps;
			d.CarSettings_FuelAlertEnabled = CarManager.FuelAlertEnabled ? 1 : 0; d.CarSettings_FuelAlertLaps = CarManager.FuelAlertLaps;
			d.CarSettings_FuelAlertActive = low ? 1 : 0; d.CarSettings_FuelAlertFuelRemainingLaps = d.EstimatedFuelRemaingLaps ?? 0;
			// fuelAlert is told on each frame whether the condition holds; the event fires only on
			// frames where it reports Elapsed, and it is then reset.
			fuelAlert.Started = low;
			if (fuelAlert.Elapsed)
			{
				fuelAlert.Reset();
				LowFuelLapsAlert?.Invoke(d.EstimatedFuelRemaingLaps.Value, this);
			}
		}

		static TimeSpan? Min(TimeSpan? a, TimeSpan? b) => a == null || b < a ? b : a;
	}
}
