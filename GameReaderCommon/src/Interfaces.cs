using GameReaderCommon.Feedback;
using GameReaderCommon.Replays;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace GameReaderCommon
{
    /// <summary>
    /// Gives access to the car manager without needing the full game manager.
    /// </summary>
    public interface ICarManager
    {
        CarManager CarManager { get; }
    }
    public interface IExposable
    {
        IEnumerable<ExposableObject> GetValues();
    }
    public interface IFuelStatisticsProvider
    {
        double GetFuelRemainingLaps();
    }
    /// <summary>
    /// Callers take the first pair as the default action, so the order must be kept.
    /// </summary>
    public interface IGameActionsProvider
    {
        /// <summary>
        /// returns a dictionnary of actions name mapped to an action invoked when triggered. 
        /// The first item will be the default action.
        /// </summary>
        /// <returns></returns>
        IEnumerable<KeyValuePair<string, Action>> GetGameActions();
    }
    /// <summary>
    /// Interface allowing a game to manage it's installation status and install itself. This is optionnal. If missing, game will alwawys be presented 
    /// as installed and parameters won't be managed.
    /// </summary>
    public interface IGameInstallManager
    {
        void SetUDPPort(int port);
        void SetSteamInstallPath(string installPath);
        /// <summary>
        /// installs the required configurationfor the game
        /// </summary>
        /// <returns>true is configured</returns>
        bool ConfigureGame();
        /// <summary>
        /// Returns the install status for the game.
        /// </summary>
        /// <returns></returns>
        GameInstallStatus GetInstallStatus();
    }
    /// <summary>
    /// Marker interface used to instanciate a gamemanagerinstancemanager
    /// </summary>
    public interface IGameInstallManagerAttribute
    {
        /// <summary>
        /// Returns the install manager for a game; it is used when a game declares one.
        /// </summary>
        IGameInstallManager CreateInstance();
    }
    public interface IGameManager : ICarManager
    {
        /// <summary>
        /// Called to check the reader's thread state.
        /// </summary>
        bool CheckThread();
        int ReplayScreenCaptureFPS { get; set; }
        ITrackStatisticsProvider TrackStatisticsProvider { get; set; }
        IFuelStatisticsProvider FuelStatisticsProvider { get; set; }
        /// <summary>
        /// Indicates the feedback chanels supported by this game.
        /// </summary>
        /// <returns></returns>
        GameReaderCommon.Feedback.FeedbackCapabilities GetFeedbackCapabilities();
        /// <summary>
        /// Can be used to add process names dynamically
        /// </summary>
        /// <param name="names"></param>
        void AddProcessNames(string[] names);
        /// <summary>
        /// in case of a steam game, the detected installation path.
        /// </summary>
        string DetectedInstallPath { get; set; }
        /// <summary>
        /// an installation manager when provided. null for no installation needed (or available)
        /// </summary>
        IGameInstallManager InstallManager { get; set; }
        /// <summary>
        /// Write-only: callers can request the discard but cannot read it back.
        /// </summary>
        bool DiscardCurrentMap { set; }
        /// <summary>
        /// Local speed unit
        /// </summary>
        LocalSpeedUnit LocalSpeedUnit { get; set; }
        LeaderBoardGapMode LeaderBoardGapMode { get; set; }
        LocalPressureUnit LocalPressureUnit { get; set; }
        LocalTemperatureUnit LocalTemperatureUnit { get; set; }
        /// <summary>
        /// Local fuel unit
        /// </summary>
        LocalFuelUnit LocalFuelUnit { get; set; }
        void ResetMaxSpeed();
        /// <summary>
        /// Returns the replay status.
        /// </summary>
        /// <returns></returns>
        ReplayStatus GetReplayStatus();
        /// <summary>
        /// Input and output are coordinate arrays in the game's layout.
        /// </summary>
        double[] ToAbsoluteCoordinates(double[] source);
        /// <summary>
        /// The replay mode for the game.
        /// </summary>
        ReplayModes ReplayMode { get; set; }
        /// <summary>
        /// Replay records played per update while replaying.
        /// </summary>
        uint ReplaySpeed { get; set; }
        /// <summary>
        /// Gets the available replay files
        /// </summary>
        /// <returns></returns>
        ObservableCollection<ReplayEntry> GetReplays();
        event CarChangedDelegate CarChanged;
        event DataUpdatedDelegate DataUpdated;
        event DataSampleChangedDelegate DataSampleChanged;
        event GameRunningChangedDelegate GameStateChanged;
        event NewLapDelegate NewLap;
        event SessionRestartDelegate SessionRestart;
        event TrackChangedDelegate TrackChanged;
        event LowFuelLapsAlertDelegate LowFuelLapsAlert;
        /// <summary>
        /// Reader state and control: Start and Stop run the reader, and UpdateInterval sets its
        /// refresh rate.
        /// </summary>
        bool Enabled { get; set; }
        GameData GameData { get; }
        double UpdateInterval { get; set; }
        void Start();
        void Stop();
        object GetRawDataSample();
        /// <summary>
        /// Obtain the human-readable game name for this game.
        /// </summary>
        /// <returns></returns>
        string GameName();
        /// <summary>
        /// Lists the process names that must be killed in order to restart the game (NOT killed). They will be respawn by SimHub parallel
        /// to the game
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetProcesseNames();
        /// <summary>
        /// Gets the track by it's code from the game, or default
        /// </summary>
        /// <param name="trackCode"></param>
        /// <returns></returns>
        GameTrack GetTrack(string trackCode);
        /// <summary>
        /// gets a car by it's code, from the game or default.
        /// </summary>
        /// <param name="carCode"></param>
        /// <returns></returns>
        GameCar GetCar(string carCode);
        /// <summary>
        /// Minimum tyre wear percentage considered as valid.
        /// </summary>
        double MinimumTyreWear { get; set; }
        /// <summary>
        /// if ReplayMode equals Replay, you can set a replay filename (must exist !)
        /// </summary>
        string RequestedReplay { get; set; }
        /// <summary>
        /// If in replay mode, gets the current replay filename. If in live mode, returns the path to store the replays.
        /// </summary>
        string ReplayPath { get; set; }
        /// <summary>
        /// The game name and reader sub-code are set from outside rather than fixed by the reader.
        /// </summary>
        void SetGameName(string code);
        void SetReaderSubCode(string code);
    }
    public interface IGameManagerDiscovery
    {
        /// <summary>
        /// The type of the reader
        /// </summary>
        Type ReaderType { get; }
        /// <summary>
        /// if steam based, the steam ID or null
        /// </summary>
        string SteamId { get; }
        /// <summary>
        /// some optionnal help path
        /// </summary>
        string HelpPath { get; }
        /// <summary>
        /// human readable name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// persistent code (does not change)
        /// </summary>
        string Code { get; }
        /// <summary>
        /// Game features
        /// </summary>
        GameFeatures GameFeatures { get; }
    }

    public interface ITrackStatisticsProvider
    {
        /// <summary>
        /// Compute the average race time
        /// </summary>
        /// <param name="position"></param>
        /// <param name="currentLap"></param>
        /// <returns></returns>
        double? GetEstimatedRaceTime(double[] position, int currentLap);
        /// <summary>
        /// Returns the best lap ever for this game/track/car
        /// </summary>
        /// <returns></returns>
        double? GetAllTimeBestLap();
        /// <summary>
        /// Gets the track length 
        /// </summary>
        /// <returns></returns>
        double GetTrackLength();
        /// <summary>
        /// Gets the position in percent of the track
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        double? GetTrackPositionPercent(double[] position);
    }
    /// <summary>
    /// Games that forward received UDP packets to each listed endpoint.
    /// </summary>
    public interface IUDPForward
    {
        List<IPEndPoint> UDPForwardTargets { get; set; }
    }
    public interface IUDPGame : IGameManager
    {
        /// <summary>
        /// UDP port for the sim game 
        /// </summary>
        int UDPPort { get; set; }
        /// <summary>
        /// Returns a disposable reader bound to the given port; the caller owns it and disposes it.
        /// </summary>
        IDisposable GetNewReader(int port);
    }
}
