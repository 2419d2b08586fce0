/*
 * Holds the settings and live state that the main WPF window binds to. Most setters raise
 * PropertyChanged only when the new value differs from the old one. Plain values live in backing
 * fields, while a second group reads and writes SimHubWPF.Properties.Settings.Default directly and
 * keeps no copy. Derived properties such as UseMphAsLocal, UIScale, SimHubWSPort,
 * ShowListeningPort and the Is*Mode flags have no storage, so the setters they depend on also
 * raise their names. Replay mode is read from and written to the current game's Instance;
 * switching to playback or record goes through a dialog whose OK handler finishes the change
 * later. The game list shown to the user is rebuilt from SupportedGames, GameFilter and
 * IsGameEditMode.
 */
using GameReaderCommon;
using MahApps.Metro.IconPacks;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHubWPF.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WoteverCommon;
using WoteverCommon.WPF;

namespace SimHubWPF
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings refresh. Every notification goes through
    /// PropertyChanged, raised either by RaiseOnPropertyChanged or by a direct Invoke.
    /// </summary>
    public class MainModel : INotifyPropertyChanged
    {
        SupportedGameManager _CurrentGame;
        ObservableCollection<Mapping> _EventMappings;
        ObservableCollection<InputMapping> _InputMappings;
        bool _DevelopperMode;
        string _RefreshRate;
        bool _IsConnected;
        bool _StartMinimized;
        bool _MinimizeInTray;
        bool _AutoSwitchGame;
        bool _StartWithWindows;
        bool _ShowRefreshRate;
        LocalPressureUnit _PressureUnit;
        LocalTemperatureUnit _TemperatureUnit;
        LocalFuelUnit _FuelUnit;
        LocalSpeedUnit _LocalSpeedUnit;
        string _StartupPlugin;
        LeaderBoardGapMode _LeaderBoardGapMode;
        /// <summary>
        /// Holds the replay controls window opened after a playback replay is chosen, or null when
        /// none is open. It is closed and cleared whenever the replay mode changes.
        /// </summary>
        private ReplayControls ReplayControls;
        ObservableCollection<PluginActivation> _EnabledPlugins;
        ObservableCollection<SupportedGameManager> _SupportedGames;
        string _GameFilter;
        ObservableCollection<SupportedGameManager> _ShownSupportedGames;
        string _Version;
        ThemeModel _Theme;
        string _LicensedTo;
        bool _IsValidLicense;
        bool _ShowPasteLicense;
        bool _UpdateAvailable;
        string _ListeningUDPPort;
        string _NewVersion;
        bool _EnableWebPluginSync;
        bool _UseATBestWhenNoSessionBest;
        PluginManager _PluginManager;

        /// <summary>
        /// ReplayMode and the three Is*Mode flags read through CurrentGame.Instance, so replacing
        /// the game also raises their names. This lets bindings pick up the new game's mode.
        /// </summary>
        public SupportedGameManager CurrentGame
        {
            get => _CurrentGame;
            set
            {
                // Equals handles a null old value and compares by the type's own equality.
                // Assigning the same game raises nothing.
                if (Equals(_CurrentGame, value)) return;
                _CurrentGame = value;
                RaiseOnPropertyChanged(nameof(ReplayMode));
                RaiseOnPropertyChanged(nameof(IsLiveMode));
                RaiseOnPropertyChanged(nameof(IsReplayMode));
                RaiseOnPropertyChanged(nameof(IsRecordMode));
                RaiseOnPropertyChanged(nameof(CurrentGame));
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<Mapping> EventMappings
        {
            get => _EventMappings;
            set
            {
                if (Equals(_EventMappings, value)) return;
                _EventMappings = value;
                RaiseOnPropertyChanged(nameof(EventMappings));
            }
        }
        public ObservableCollection<InputMapping> InputMappings
        {
            get => _InputMappings;
            set
            {
                if (Equals(_InputMappings, value)) return;
                _InputMappings = value;
                RaiseOnPropertyChanged(nameof(InputMappings));
            }
        }
        public bool DevelopperMode
        {
            get => _DevelopperMode;
            set
            {
                if (_DevelopperMode == value) return;
                _DevelopperMode = value;
                RaiseOnPropertyChanged(nameof(DevelopperMode));
            }
        }
        public string RefreshRate
        {
            get => _RefreshRate;
            // The internal setter means only code in this assembly can push a refresh rate.
            // Bindings can only read it.
            internal set
            {
                if (string.Equals(_RefreshRate, value, StringComparison.Ordinal)) return;
                _RefreshRate = value;
                RaiseOnPropertyChanged(nameof(RefreshRate));
            }
        }
        public bool IsConnected
        {
            get => _IsConnected;
            internal set
            {
                if (_IsConnected == value) return;
                _IsConnected = value;
                RaiseOnPropertyChanged(nameof(IsConnected));
            }
        }
        public bool StartMinimized
        {
            get => _StartMinimized;
            set
            {
                if (_StartMinimized == value) return;
                _StartMinimized = value;
                RaiseOnPropertyChanged(nameof(StartMinimized));
            }
        }
        public bool MinimizeInTray
        {
            get => _MinimizeInTray;
            set
            {
                if (_MinimizeInTray == value) return;
                _MinimizeInTray = value;
                RaiseOnPropertyChanged(nameof(MinimizeInTray));
            }
        }
        public bool AutoSwitchGame
        {
            get => _AutoSwitchGame;
            set
            {
                if (_AutoSwitchGame == value) return;
                _AutoSwitchGame = value;
                RaiseOnPropertyChanged(nameof(AutoSwitchGame));
            }
        }
        public bool StartWithWindows
        {
            get => _StartWithWindows;
            set
            {
                if (_StartWithWindows == value) return;
                _StartWithWindows = value;
                RaiseOnPropertyChanged(nameof(StartWithWindows));
            }
        }
        /// <summary>
        /// Exposes the shared localization singleton as a bindable property. Nothing is stored per
        /// model.
        /// </summary>
        public WelraLix.LocalizationProvider LocalizationProvider => WelraLix.LocalizationProvider.Instance;

        public bool ShowRefreshRate
        {
            get => _ShowRefreshRate;
            set
            {
                if (_ShowRefreshRate == value) return;
                _ShowRefreshRate = value;
                RaiseOnPropertyChanged(nameof(ShowRefreshRate));
            }
        }

        /// <summary>
        /// This is derived from LocalSpeedUnit. Setting true stores Mph and setting false stores
        /// Kmh, so any other unit reads as false.
        /// </summary>
        public bool UseMphAsLocal
        {
            get => LocalSpeedUnit == LocalSpeedUnit.Mph;
            set
            {
                // Comparing against the derived getter means that setting false while the unit is,
                // say, Kmh returns here. It leaves the unit untouched instead of forcing Kmh.
                if (UseMphAsLocal == value) return;
                LocalSpeedUnit = value ? LocalSpeedUnit.Mph : LocalSpeedUnit.Kmh;
                RaiseOnPropertyChanged(nameof(UseMphAsLocal));
            }
        }
        public LocalPressureUnit PressureUnit
        {
            get => _PressureUnit;
            set
            {
                if (_PressureUnit == value) return;
                _PressureUnit = value;
                RaiseOnPropertyChanged(nameof(PressureUnit));
            }
        }
        public LocalTemperatureUnit TemperatureUnit
        {
            get => _TemperatureUnit;
            set
            {
                if (_TemperatureUnit == value) return;
                _TemperatureUnit = value;
                RaiseOnPropertyChanged(nameof(TemperatureUnit));
            }
        }
        public LocalFuelUnit FuelUnit
        {
            get => _FuelUnit;
            set
            {
                if (_FuelUnit == value) return;
                _FuelUnit = value;
                RaiseOnPropertyChanged(nameof(FuelUnit));
            }
        }
        public LocalSpeedUnit LocalSpeedUnit
        {
            get => _LocalSpeedUnit;
            set
            {
                if (_LocalSpeedUnit == value) return;
                _LocalSpeedUnit = value;
                // UseMphAsLocal is computed from this field, so its name is raised here too. A
                // direct change of LocalSpeedUnit then updates checkboxes bound to the Mph flag.
                RaiseOnPropertyChanged(nameof(UseMphAsLocal));
                RaiseOnPropertyChanged(nameof(LocalSpeedUnit));
            }
        }

       
        
        /// <summary>
        /// The scale is stored as a whole percentage. UIScale turns it into a factor, so this
        /// setter also raises UIScale.
        /// </summary>
        public int UIScalePercent
        {
            get => UIScalePercentInternal;
            set
            {
                if (UIScalePercentInternal == value) return;
                UIScalePercentInternal = value;
                RaiseOnPropertyChanged(nameof(UIScale));
                RaiseOnPropertyChanged(nameof(UIScalePercent));
            }
        }

        /// <summary>
        /// Defaults to 100 percent, which gives a UIScale of 1.0 until a setting is loaded.
        /// </summary>
        int UIScalePercentInternal = 100;
        public StartMode StartMode
        {
            get => _StartMode;
            set
            {
                if (_StartMode == value) return;
                _StartMode = value;
                // IsSpecificPluginStartMode depends only on StartMode, so it is re-raised whenever
                // the mode changes.
                RaiseOnPropertyChanged(nameof(IsSpecificPluginStartMode));
                RaiseOnPropertyChanged(nameof(StartMode));
            }
        }


        public bool IsSpecificPluginStartMode => StartMode == StartMode.SpecificPlugin;

        public string StartupPlugin
        {
            get => _StartupPlugin;
            set
            {
                if (string.Equals(_StartupPlugin, value, StringComparison.Ordinal)) return;
                _StartupPlugin = value;
                RaiseOnPropertyChanged(nameof(StartupPlugin));
            }
        }

        public double UIScale
        {
            // Divides by 100.0f so integer percentages give fractional factors. For example, 125
            // gives 1.25 and 90 gives 0.9.
            get => UIScalePercent / 100.0f;
        }

        /// <summary>
        /// New models start in the game list mode, so IsSpecificPluginStartMode is false until
        /// StartMode is set to SpecificPlugin.
        /// </summary>
        StartMode _StartMode = StartMode.GameList;

        public LeaderBoardGapMode LeaderBoardGapMode
        {
            get => _LeaderBoardGapMode;
            set
            {
                if (_LeaderBoardGapMode == value) return;
                _LeaderBoardGapMode = value;
                RaiseOnPropertyChanged(nameof(LeaderBoardGapMode));
            }
        }

        
        public ReplayModes ReplayMode
        {
            // Falls back to Live when no game is selected or the game has no Instance. The Is*Mode
            // flags therefore report live mode in that case.
            get => CurrentGame?.Instance?.ReplayMode ?? ReplayModes.Live;
            set
            {
                // Compares with the getter, so with no game selected, setting Live is ignored. Any
                // other value only raises notifications, because no instance exists to change.
                if (ReplayMode == value) return;
                if (CurrentGame?.Instance != null)
                {
                    // The capture frame rate is applied before every mode change, whatever the
                    // target mode. For example, with video enabled at 30 FPS it becomes 30; with
                    // video disabled it becomes 0.
                    CurrentGame.Instance.ReplayScreenCaptureFPS = IncludeVideoInRecords ? RecordsVideoFPS : 0;
                    // Playback is not switched at once. A replay must first be chosen in the
                    // ReplayManager dialog, and only a playback request from a non-playback mode
                    // opens that dialog.
                    if (value == ReplayModes.Playback && CurrentGame.Instance.ReplayMode != ReplayModes.Playback)
                    {
                        (System.Windows.Application.Current.MainWindow as MainWindow).DisableReplayControls();
                        // The dialog lists the replays returned by the current game's Instance.
                        // Its OK event carries the chosen path, which may be null.
                        var m = new ReplayManager()
                        {
                            DataContext = CurrentGame?.Instance.GetReplays()
                        };
                        string filename = null;
                        // Runs when the dialog reports OK. It closes any previous controls window
                        // first, and a null path leaves the mode unchanged.
                        m.OK += (object s, string replayPath) =>
                        {
                            filename = replayPath;
                            ReplayControls?.Close();
                            ReplayControls = null;
                            if (filename != null)
                            {
                                // The requested replay is set before the mode, so the instance
                                // already knows which file to play when it enters playback.
                                CurrentGame.Instance.RequestedReplay = filename;
                                CurrentGame.Instance.ReplayMode = value;
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReplayMode)));
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReplayMode)));
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLiveMode)));
                                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordMode)));
                                // The controls window is shown only when the instance returns a
                                // replay status. A null status leaves playback running without the
                                // window.
                                var status = CurrentGame.Instance.GetReplayStatus();
                                if (status != null)
                                {
                                    // Reuses an already open ReplayControls window of the
                                    // application when one exists. Otherwise a new one is created,
                                    // so at most one is expected.
                                    var replayControls = System.Windows.Application.Current.Windows.OfType<ReplayControls>().FirstOrDefault();
                                    if (replayControls == null)
                                    {
                                        replayControls = new ReplayControls();
                                        replayControls.DataContext = status;
                                    }

                                    replayControls.DataContext = status;
                                    // Owning the window by the main window keeps it tied to that
                                    // window.
                                    replayControls.Owner = System.Windows.Application.Current.MainWindow;
                                    replayControls.Show();

                                    ReplayControls = replayControls;

                                }
                            }
                            (System.Windows.Application.Current.MainWindow as MainWindow).EnableReplayControls();
                        };
                        // The empty callback means closing the dialog has no further effect here.
                        // All work happens in the OK handler above.
                        DashboardEditor.ShowChildWindow(System.Windows.Application.Current.MainWindow as MainWindow, m, a => {
                        });
                    }
                    else
                    {
                        // Record, Live, and Playback while already in playback are written
                        // straight to the instance, with no dialog.
                        CurrentGame.Instance.ReplayMode = value;

                        try
                        {
                            // Closes the controls window only if it has not already closed itself.
                            // Any exception thrown while closing is discarded, so the mode change
                            // still completes.
                            if (ReplayControls != null && !ReplayControls.ReplayClosed)
                            {
                                ReplayControls?.Close();
                            }

                            ReplayControls = null;
                        }
                        catch
                        {
                        }

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReplayMode)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReplayMode)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLiveMode)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordMode)));
                    }
                }
                // These notifications run for every change, including the one that only opened the
                // dialog. Bindings then re-read the getter, which reports whatever mode the
                // instance holds at that moment.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReplayMode)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReplayMode)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLiveMode)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordMode)));
                RaiseOnPropertyChanged(nameof(IsLiveMode));
                RaiseOnPropertyChanged(nameof(IsReplayMode));
                RaiseOnPropertyChanged(nameof(IsRecordMode));
                RaiseOnPropertyChanged(nameof(ReplayMode));
            }
        }

        public bool IsLiveMode
        {
            get => ReplayMode == ReplayModes.Live;
            set
            {
                // Only true has an effect. False while live reassigns Live, which the ReplayMode
                // setter drops as unchanged. False while not live already equals the flag and
                // returns here.
                if (IsLiveMode == value) return;
                ReplayMode = ReplayModes.Live;
                RaiseOnPropertyChanged(nameof(IsLiveMode));
            }
        }

        public bool IsReplayMode
        {
            get => ReplayMode == ReplayModes.Playback;
            set
            {
                // As with IsLiveMode, false never leaves playback. True goes through ReplayMode
                // and so opens the replay picker when a game instance exists.
                if (IsReplayMode == value) return;
                ReplayMode = ReplayModes.Playback;
                RaiseOnPropertyChanged(nameof(IsReplayMode));
            }
        }

        /// <summary>
        /// Setting it true opens the record settings dialog instead of switching directly. False is
        /// ignored: a bound radio button pushes it when choosing another mode unchecks it, and that
        /// mode's own setter leaves Record.
        /// </summary>
        public bool IsRecordMode
        {
            get => ReplayMode == ReplayModes.Record;
            set
            {
                // Already recording means there is nothing to confirm, so no dialog opens.
                if (!value || IsRecordMode) return;
                (System.Windows.Application.Current.MainWindow as MainWindow).DisableReplayControls();
                // The settings dialog is bound to this model. Any edits it makes to video and
                // frame rate settings are in place before the OK handler sets the mode.
                var m = new RecordSettings()
                {
                    DataContext = this
                };
                m.OK +=
                    (object s, bool confirmed) =>
                    {
                        // Only a confirmed dialog switches to Record, through the ReplayMode
                        // setter, which also applies the capture frame rate read at that moment.
                        // The replay controls are re-enabled whether or not it was confirmed.
                        if (confirmed)
                        {
                            ReplayMode = ReplayModes.Record;
                        }

                        (System.Windows.Application.Current.MainWindow as MainWindow).EnableReplayControls();
                    };
                SimHub.Plugins.Configuration.ShowChildWindow(m);
                // Raised so a radio button that was just checked re-reads the getter. Until the
                // dialog is confirmed, the getter still reports the previous mode.
                RaiseOnPropertyChanged(nameof(IsRecordMode));
            }
        }


        bool _IsGameEditMode = false;
        /// <summary>
        /// Newtonsoft.Json skips this flag when serializing, so edit mode is never saved and a
        /// deserialized model starts with it off.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsGameEditMode
        {
            get => _IsGameEditMode;
            set
            {
                if (_IsGameEditMode == value) return;
                _IsGameEditMode = value;
                // The shown list is rebuilt before the change is announced. Bindings reacting to
                // IsGameEditMode then already see the matching list.
                OnIsGameEditModeChanged();
                RaiseOnPropertyChanged(nameof(IsGameEditMode));
            }
        }


        /// <summary>
        /// Switching edit mode changes which games are visible, so the list is rebuilt.
        /// </summary>
        public void OnIsGameEditModeChanged()
        {
            RefreshShownGames();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _AllowNonCertified = false;
        public bool AllowNonCertified
        {
            get => _AllowNonCertified;
            set
            {
                if (_AllowNonCertified == value) return;
                // A null EnabledPlugins counts as empty. The flag is copied only to plugins in the
                // collection at the moment it changes, before the new value is stored.
                foreach (var i in EnabledPlugins ?? new ObservableCollection<PluginActivation>())
                {
                    i.AllowNonCertified = value;
                }

                _AllowNonCertified = value;
                RaiseOnPropertyChanged(nameof(AllowNonCertified));
            }
        }
        public bool AdvancedLogging
        {
            // Reads and writes go straight to the application settings object, so the value
            // persists only as that object is saved.
            get => SimHubWPF.Properties.Settings.Default.AdvancedLogging;
            set
            {
                if (AdvancedLogging == value) return;
                SimHubWPF.Properties.Settings.Default.AdvancedLogging = value;
                RaiseOnPropertyChanged(nameof(AdvancedLogging));
            }
        }

        public bool UseHigherPriority
        {
            get => SimHubWPF.Properties.Settings.Default.HigherPriority;
            set
            {
                if (UseHigherPriority == value) return;
                SimHubWPF.Properties.Settings.Default.HigherPriority = value;
                // The new value is stored in the settings before MainWindow.SetProcessPriority is
                // called.
                MainWindow.SetProcessPriority();
                RaiseOnPropertyChanged(nameof(UseHigherPriority));
            }
        }

        
        public bool RunAsAdmin
        {
            get => SimHubWPF.Properties.Settings.Default.RunAsAdmin;
            set
            {
                if (RunAsAdmin == value) return;
                SimHubWPF.Properties.Settings.Default.RunAsAdmin = value;
                RaiseOnPropertyChanged(nameof(RunAsAdmin));
            }
        }

        public int SimHubWebPort
        {
            get => SimHubWPF.Properties.Settings.Default.SimHubWebPort;
            set
            {
                if (SimHubWebPort == value) return;
                SimHubWPF.Properties.Settings.Default.SimHubWebPort = value;
                // SimHubWSPort is computed from this setting, so it is re-raised too.
                RaiseOnPropertyChanged(nameof(SimHubWSPort));
                RaiseOnPropertyChanged(nameof(SimHubWebPort));
            }
        }
        public bool UseCustomReplayFolder
        {
            get => SimHubWPF.Properties.Settings.Default.UseCustomReplayPath;
            set
            {
                if (UseCustomReplayFolder == value) return;
                SimHubWPF.Properties.Settings.Default.UseCustomReplayPath = value;
                RaiseOnPropertyChanged(nameof(UseCustomReplayFolder));
            }
        }

        public string CustomReplayFolder
        {
            get => SimHubWPF.Properties.Settings.Default.ReplayPath;
            set
            {
                // Uses ordinal comparison, so a change in letter case counts as a new folder and
                // raises the event.
                if (string.Equals(CustomReplayFolder, value, StringComparison.Ordinal)) return;
                SimHubWPF.Properties.Settings.Default.ReplayPath = value;
                RaiseOnPropertyChanged(nameof(CustomReplayFolder));
            }
        }

        public bool IncludeVideoInRecords
        {
            get => SimHubWPF.Properties.Settings.Default.EnableReplayVideo;
            set
            {
                if (IncludeVideoInRecords == value) return;
                SimHubWPF.Properties.Settings.Default.EnableReplayVideo = value;
                RaiseOnPropertyChanged(nameof(IncludeVideoInRecords));
            }
        }

        public int RecordsVideoFPS
        {
            get => SimHubWPF.Properties.Settings.Default.ReplayVideoFPS;
            set
            {
                if (RecordsVideoFPS == value) return;
                SimHubWPF.Properties.Settings.Default.ReplayVideoFPS = value;
                RaiseOnPropertyChanged(nameof(RecordsVideoFPS));
            }
        }

        public bool UseCurrentGameBanner
        {
            get => SimHubWPF.Properties.Settings.Default.UseCurrentGameBanner;
            set
            {
                if (UseCurrentGameBanner == value) return;
                SimHubWPF.Properties.Settings.Default.UseCurrentGameBanner = value;
                RaiseOnPropertyChanged(nameof(UseCurrentGameBanner));
            }
        }

        public bool HideCarSettings
        {
            get => SimHubWPF.Properties.Settings.Default.HideCarSettings;
            set
            {
                if (HideCarSettings == value) return;
                SimHubWPF.Properties.Settings.Default.HideCarSettings = value;
                RaiseOnPropertyChanged(nameof(HideCarSettings));
            }
        }
        public bool CloseInTray
        {
            get => SimHubWPF.Properties.Settings.Default.CloseInTray;
            set
            {
                if (CloseInTray == value) return;
                SimHubWPF.Properties.Settings.Default.CloseInTray = value;
                RaiseOnPropertyChanged(nameof(CloseInTray));
            }
        }

        public int SoundVolume
        {
            get => SimHubWPF.Properties.Settings.Default.SoundVolume;
            set
            {
                if (SoundVolume == value) return;
                SimHubWPF.Properties.Settings.Default.SoundVolume = value;
                RaiseOnPropertyChanged(nameof(SoundVolume));
            }
        }
        /// <summary>
        /// The socket port is always one above the web port. For example, a web port of 8080 gives
        /// 8081.
        /// </summary>
        public int SimHubWSPort => SimHubWPF.Properties.Settings.Default.SimHubWebPort + 1;


        public ObservableCollection<PluginActivation> EnabledPlugins
        {
            get => _EnabledPlugins;
            set
            {
                if (Equals(_EnabledPlugins, value)) return;
                _EnabledPlugins = value;
                RaiseOnPropertyChanged(nameof(EnabledPlugins));
            }
        }
        public ObservableCollection<SupportedGameManager> SupportedGames
        {
            get => _SupportedGames;
            set
            {
                if (Equals(_SupportedGames, value)) return;
                _SupportedGames = value;
                RaiseOnPropertyChanged(nameof(SupportedGames));
            }
        }

        /// <summary>
        /// Shared by every OnGameFilterChanged call, so typing quickly schedules refreshes through
        /// one throttle instead of one per keystroke.
        /// </summary>
        WoteverCommon.WPF.DebounceDispatcher debounceTimer = new WoteverCommon.WPF.DebounceDispatcher();
        /// <summary>
        /// Outside edit mode it builds a new collection of games that are not hidden and that match
        /// the filter. In edit mode it exposes the SupportedGames collection itself, so hidden
        /// games stay visible and edits act on the source list.
        /// </summary>
        public void RefreshShownGames()
        {
            if (!IsGameEditMode)
            {
                ShownSupportedGames = new ObservableCollection<SupportedGameManager>(SupportedGames.Where(i => !i.IsHidden).Where(i => FilterGame(i)).ToList());
            }
            else
            {
                ShownSupportedGames = SupportedGames;
            }
        }

        private bool FilterGame(SupportedGameManager game)
        {
            // An empty or whitespace filter keeps every game.
            if (string.IsNullOrWhiteSpace(GameFilter)) return true;
            // Tries a case-insensitive substring match with the invariant culture on the trimmed
            // filter. For example, "  game " is trimmed to "game", which matches "Test Game" at
            // index 5.
            if (System.Globalization.CultureInfo.InvariantCulture.CompareInfo.IndexOf(game.Name, GameFilter.Trim(), System.Globalization.CompareOptions.IgnoreCase) >= 0)
            {
                return true;
            }
            // A game missing the substring test can still match through FuzzyMatcher. Only its
            // true or false result is used.
            if (FuzzyMatcher.FuzzyMatch(game.Name, GameFilter.Trim(), out var score))
            {
                return true;
            }
            return false;
        }

        public string GameFilter
        {
            get => _GameFilter;
            set
            {
                // Ordinal comparison avoids a rebuild when the same text is assigned again.
                if (string.Equals(_GameFilter, value, StringComparison.Ordinal)) return;
                _GameFilter = value;
                // The list refresh is requested before the filter change is announced.
                OnGameFilterChanged();
                RaiseOnPropertyChanged(nameof(GameFilter));
            }
        }
        public void OnGameFilterChanged()
        {
            // Clearing the filter restores the full list at once rather than waiting for the
            // throttle.
            if (string.IsNullOrWhiteSpace(GameFilter))
            {
                RefreshShownGames();
            }
            // Every change, including a cleared one, also schedules RefreshShownGames through the
            // debounce helper with an interval of 200.
            debounceTimer.Throttle(200, (o) => RefreshShownGames());
        }
        public ObservableCollection<SupportedGameManager> ShownSupportedGames
        {
            get => _ShownSupportedGames;
            set
            {
                // Equals compares references here. Each non-edit refresh creates a new collection,
                // so it always raises the event, while reassigning SupportedGames in edit mode
                // does not.
                if (Equals(_ShownSupportedGames, value)) return;
                _ShownSupportedGames = value;
                RaiseOnPropertyChanged(nameof(ShownSupportedGames));
            }
        }
        public string Version
        {
            get => _Version;
            set
            {
                if (string.Equals(_Version, value, StringComparison.Ordinal)) return;
                _Version = value;
                RaiseOnPropertyChanged(nameof(Version));
            }
        }

        public ThemeModel Theme
        {
            get => _Theme;
            set
            {
                if (Equals(_Theme, value)) return;
                _Theme = value;
                RaiseOnPropertyChanged(nameof(Theme));
            }
        }

        public string LicensedTo
        {
            get => _LicensedTo;
            set
            {
                if (string.Equals(_LicensedTo, value, StringComparison.Ordinal)) return;
                _LicensedTo = value;
                RaiseOnPropertyChanged(nameof(LicensedTo));
            }
        }

        public bool IsValidLicense
        {
            get => _IsValidLicense;
            internal set
            {
                if (_IsValidLicense == value) return;
                _IsValidLicense = value;
                RaiseOnPropertyChanged(nameof(IsValidLicense));
            }
        }

        public bool ShowPasteLicense
        {
            get => _ShowPasteLicense;
            internal set
            {
                if (_ShowPasteLicense == value) return;
                _ShowPasteLicense = value;
                RaiseOnPropertyChanged(nameof(ShowPasteLicense));
            }
        }

        public bool UpdateAvailable
        {
            get => _UpdateAvailable;
            internal set
            {
                if (_UpdateAvailable == value) return;
                _UpdateAvailable = value;
                RaiseOnPropertyChanged(nameof(UpdateAvailable));
            }
        }

        public string ListeningUDPPort
        {
            get => _ListeningUDPPort;
            set
            {
                if (string.Equals(_ListeningUDPPort, value, StringComparison.Ordinal)) return;
                _ListeningUDPPort = value;
                RaiseOnPropertyChanged(nameof(ShowListeningPort));
                RaiseOnPropertyChanged(nameof(ListeningUDPPort));
            }
        }
        /// <summary>
        /// Any non-null port, even an empty string, counts as one to show. The port setter raises
        /// this name as well.
        /// </summary>
        public bool ShowListeningPort => ListeningUDPPort != null;

        public string NewVersion
        {
            get => _NewVersion;
            internal set
            {
                if (string.Equals(_NewVersion, value, StringComparison.Ordinal)) return;
                _NewVersion = value;
                RaiseOnPropertyChanged(nameof(NewVersion));
            }
        }

        public bool EnableWebPluginSync
        {
            get => _EnableWebPluginSync;
            set
            {
                if (_EnableWebPluginSync == value) return;
                _EnableWebPluginSync = value;
                RaiseOnPropertyChanged(nameof(EnableWebPluginSync));
            }
        }

        public bool UseATBestWhenNoSessionBest
        {
            get => _UseATBestWhenNoSessionBest;
            set
            {
                if (_UseATBestWhenNoSessionBest == value) return;
                _UseATBestWhenNoSessionBest = value;
                RaiseOnPropertyChanged(nameof(UseATBestWhenNoSessionBest));
            }
        }
        public PluginManager PluginManager
        {
            get => _PluginManager;
            internal set
            {
                // The internal setter lets only this assembly attach the plugin manager. Assigning
                // the same instance raises nothing.
                if (Equals(_PluginManager, value)) return;
                _PluginManager = value;
                RaiseOnPropertyChanged(nameof(PluginManager));
            }
        }

        /// <summary>
        /// Wraps the name in event args for the overload below.
        /// </summary>
        void RaiseOnPropertyChanged(string propertyName)
        {
            RaiseOnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaiseOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

}
