using GameReaderCommon;
using GameReaderCommon.Launcher;
using GameReaderCommon.Launcher.Default;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins
{
    /// <summary>
    /// One game of the catalogue: what the games list says of it (code, name, process names
    /// without ".exe", Steam id, help path, readers), the user's settings for it, and its state in
    /// the window (active, running, paused, replay).
    /// </summary>
    public class SupportedGameManager : INotifyPropertyChanged, ILauncherInfos
    {
        /// <summary>
        /// Update intervals (ms): a licence, or a started trial, runs at 60 updates a second;
        /// otherwise 10.
        /// </summary>
        const double FullSpeedLatency = 1000d / 60, UnlicensedLatency = 100;
        static readonly TimeSpan TrialDuration = TimeSpan.FromMinutes(30);
        static DateTime trialEnd;

        bool isActive, isRunning, isPaused, isReplay, isNotRunning = true;
        string detectedInstallPath, storeId;
        ILauncher launcher;

        public string Code { get; set; }
        public string Name { get; set; }
        public string[] ProcessNames { get; set; } = new string[0];
        public string SteamId { get; set; }
        public string HelpPath { get; set; }
        public List<SupportedGameReader> Readers { get; set; } = new List<SupportedGameReader>();

        [JsonIgnore]
        public GameSettings GameSettings { get; set; } = new GameSettings();

        [JsonIgnore]
        public SupportedGameReader CurrentReader
        {
            get => Readers.FirstOrDefault(i => i.Key == GameSettings.Reader) ?? Readers.FirstOrDefault();
            set
            {
                GameSettings.Reader = value?.Key;
                OnPropertyChanged(nameof(CurrentReader));
                OnPropertyChanged(nameof(NameAndReader));
            }
        }

        [JsonIgnore]
        public string NameAndReader => Readers.Count > 1 ? Name + " (" + CurrentReader.DisplayName + ")" : Name;

        [JsonIgnore]
        public double CurrentTyreWearMinimum { get => GameSettings.TyreWearMinimum; set { GameSettings.TyreWearMinimum = value; OnPropertyChanged(nameof(CurrentTyreWearMinimum)); } }

        [JsonIgnore]
        public bool IsHidden { get => GameSettings.IsHidden; set { GameSettings.IsHidden = value; OnPropertyChanged(nameof(IsHidden)); } }

        [JsonIgnore]
        public bool IsActive { get => isActive; set { isActive = value; OnPropertyChanged(nameof(IsActive)); } }

        [JsonIgnore]
        public bool IsRunning { get => isRunning; set { isRunning = value; OnPropertyChanged(nameof(IsRunning)); } }

        [JsonIgnore]
        public bool IsPaused { get => isPaused; set { isPaused = value; OnPropertyChanged(nameof(IsPaused)); } }

        [JsonIgnore]
        public bool IsReplay { get => isReplay; set { isReplay = value; OnPropertyChanged(nameof(IsReplay)); } }

        [JsonIgnore]
        public bool IsNotRunning { get => isNotRunning; set { isNotRunning = value; OnPropertyChanged(nameof(IsNotRunning)); } }

        [JsonIgnore]
        public string DetectedInstallPath { get => detectedInstallPath; set { detectedInstallPath = value; OnPropertyChanged(nameof(DetectedInstallPath)); } }

        /// <summary>
        /// The running game manager, set by the window when the game is switched to.
        /// </summary>
        [JsonIgnore]
        public IGameManager Instance { get; set; }

        /// <summary>
        /// Made when first read, from the saved launcher settings.
        /// </summary>
        [JsonIgnore]
        public ILauncher Launcher
        {
            get
            {
                if (launcher == null)
                {
                    var defaultLauncher = new DefaultLauncher();
                    defaultLauncher.SetLauncherInfos(this);
                    defaultLauncher.LoadSettings(GameSettings.LauncherSetting ?? "{}");
                    launcher = defaultLauncher;
                }

                return launcher;
            }
        }

        string ILauncherInfos.StoreId { get => storeId; set => storeId = value; }
        string ILauncherInfos.SteamArguments => null;
        Dictionary<string, SteamStartupOption> ILauncherInfos.SteamStartupOptions => null;
        string ILauncherInfos.DefaultStartupCommand => null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The game manager's update interval (ms): full speed with a valid licence or during the
        /// trial, reduced otherwise.
        /// </summary>
        public double GetLatency() => Licensing.LicenseManager.IsValid || DateTime.Now < trialEnd ? FullSpeedLatency : UnlicensedLatency;

        /// <summary>
        /// Starts the one trial of this session: full speed for a limited time. A second call does
        /// not extend it.
        /// </summary>
        public void StartTrial()
        {
            if (trialEnd == default(DateTime))
                trialEnd = DateTime.Now + TrialDuration;
        }

        void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
