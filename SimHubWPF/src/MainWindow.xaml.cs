/*
 * Hosts the main window: it builds the main model from saved settings and discovered plugins, then
 * starts a game manager and a plugin manager for the selected game and rebuilds the plugin menus
 * and tabs around them. The constructor starts LoadData, which awaits InitModel, applies the
 * license and then runs ChangeGame on a worker thread. ChangeGame holds Lockobj and pushes all UI
 * work onto the dispatcher. Two timers, a process-start watcher and GetCurrentGame drive automatic
 * game switching, and ApplySettings restarts the managers through ChangeGame when a saved setting
 * no longer matches the running instance. Exit saves everything, stops both managers, writes a
 * performance dump and kills the process.
 */
using GameReaderCommon;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using SimHub;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins;
using SimHub.Plugins.DataPlugins.DataCore;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI.Scaling;
using SimHubWPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using WoteverCommon;
using WelraLix;
using Logging = SimHub.Logging;

namespace SimHubWPF
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IMainWindow, IScaledWindow
    {
        #region Fields

        /// <summary>
        /// Backing field for Model; the property setter also rebinds the window DataContext, so
        /// assign through Model rather than here.
        /// </summary>
        MainModel _model;
        /// <summary>
        /// Maps each plugin type to the UI object created for it (a tab, a menu item or a settings
        /// control). It stays null until the first LoadPluginsControls, and LoadDefaultTab does
        /// nothing while it is null.
        /// </summary>
        Dictionary<Type, object> plugincontrols;
        /// <summary>
        /// Fires every 0.5 s once LoadData has wired it, and only refreshes the status-bar
        /// refresh-rate text.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Set on the first Exit call so that a second trigger, such as session ending followed by
        /// window closing, does not save and stop everything twice.
        /// </summary>
        private bool isexiting;
        /// <summary>
        /// Game auto-detection timer with a 4 s interval; each tick disables it first, and it is
        /// re-armed either by the tick itself or by ProcessStartEvent.
        /// </summary>
        private DispatcherTimer autodetectTimer = new DispatcherTimer();
        /// <summary>
        /// Last window state that was not Minimized; restoring from the tray or the command line
        /// reapplies it.
        /// </summary>
        private WindowState m_storedWindowState = WindowState.Normal;
        /// <summary>
        /// Lets LoadDefaultTab choose the startup tab only once; it is cleared only after a
        /// selection has been applied.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Serialises ChangeGame so the timer, command line and UI cannot rebuild the managers at
        /// the same time.
        /// </summary>
        private object Lockobj = new object();
        /// <summary>
        /// Download target read from the second '|' field of the version check reply; it stays null
        /// until that reply has been parsed.
        /// </summary>
        private Uri newVersionURI;
        /// <summary>
        /// Value the auto-detect timer returns to after a tick: true means keep polling every 4 s.
        /// LoadData sets it to false once the process-start watcher is running, because from then
        /// on only a new process re-arms the timer.
        /// </summary>
        private bool autodetectTimerDefaultState = true;
        /// <summary>
        /// Taken with TryEnter by the tray click handler so that overlapping clicks are dropped.
        /// </summary>
        private object restoreLock = new object();
        /// <summary>
        /// When true, MainWindow_Closing skips the close-to-tray behaviour and runs Exit.
        /// </summary>
        private bool forcedExit = false;

        #endregion

        #region Methods

        /// <summary>
        /// Create the Main window instance
        /// </summary>
        public MainWindow()
        {
            // Builds the XAML tree; every named control used below exists only after this call.
            InitializeComponent();

            // Placeholder page shown until LoadDefaultTab replaces the content with a real menu
            // item.
            HamburgerMenuControl.Content = new HamburgerMenuGlyphItemMaterial
            {
                Tag = new Loading()
            };

            // A valid license hides the nag overlay and collapses grid row 2 to zero height, so it
            // takes no space in the layout.
            if (LicenseManager.IsValid)
            {
                nagBackground.Visibility = nag.Visibility = Visibility.Hidden;
                grdmain.RowDefinitions[2].MaxHeight = 0;
                grdmain.RowDefinitions[2].MinHeight = 0;
                grdmain.RowDefinitions[2].Height = new GridLength(0);
            }

            this.Title = "SimHub";
            // The privilege banner appears only when the process is not elevated and the user has
            // not dismissed it through discardAdminAlert.
            if (!ElevatedRightsManager.IsElevated() && !SimHubWPF.Properties.Settings.Default.DiscardAdminAlert)
            {
                privilegeWarning.Visibility = Visibility.Visible;
            }

            // LoadData is async void: it returns at its first await, and the rest of the startup
            // continues after the constructor has finished.
            LoadData();
            LocationChanged += new EventHandler(this.MainWindow_LocationChanged);
            StateChanged += this.OnStateChanged;
            // Lets other code show child windows as overlays that fill this window's content area.
            Configuration.ShowChildWindow = (a) => ChildWindowManagerEx.ShowChildWindow(this, a, ChildWindowManagerEx.OverlayFillBehavior.WindowContent);
            // LoadDefaultTab needs both a loaded menu and built plugin controls. It is called from
            // here and again at the end of ChangeGame, and whichever call comes second does the
            // work.
            HamburgerMenuControl.Loaded += HamburgerMenuControl_Loaded;
            // Restores the pane open state saved by SaveSettings.
            HamburgerMenuControl.IsPaneOpen = SimHubWPF.Properties.Settings.Default.PaneOpened;
            // Calls Exit on logoff or shutdown so that settings are saved and the managers are
            // stopped before the session ends.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// Runs on the session-ending notification; Exit's isexiting guard makes a later Closing
        /// event harmless.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Exit();
        }

        private void OpenGameDir()
        {
            // Opens the detected install folder through the shell; nothing happens when no path
            // was detected, and shell errors are swallowed.
            try
            {
                if (this.Model.CurrentGame?.DetectedInstallPath != null)
                    Process.Start(this.Model.CurrentGame.DetectedInstallPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called to block replay controls; ChangeGame re-enables them through EnableReplayControls
        /// once a game has loaded.
        /// </summary>
        internal void DisableReplayControls()
        {
            replaycontrols.IsEnabled = false;
        }

        private void HamburgerMenuControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadDefaultTab();
        }

        /// <summary>
        /// Keeps the window reachable after it moves between monitors.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            System.Drawing.Rectangle myrec = new System.Drawing.Rectangle(Convert.ToInt32(this.Left), Convert.ToInt32(this.Top),
                Convert.ToInt32(this.Width), Convert.ToInt32(this.Height));
            bool isOk = false;
            foreach (WinForms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                // isOk becomes true as soon as any screen is enumerated, so the move to 20 px
                // inside the primary screen's bounds runs only when AllScreens returns nothing.
                isOk = true;
            }
            if (!isOk)
            {
                var rec = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(i => i.Primary);
                this.Left = (rec.Bounds.Left + 20);
                this.Top = (rec.Bounds.Top + 20);
            }

        }

        /// <summary>
        /// Append the expternal args
        /// </summary>
        /// <param name="args"></param>
        public void ApendArgs(string[] args)
        {
            // Handles command-line messages. Index 1 holds the command and index 2 its argument;
            // for example {x, "-triggeraction", "Foo"} calls TriggerAction("Foo").
            try
            {
                var filteredargs = args.Skip(1).ToList();
            }
            catch
            {
            }

            // Commands are trimmed and lower-cased first, so "-EXIT " matches "-exit". An unknown
            // or missing command falls through to showing the window.
            if (args.Length > 1)
            {
                switch (args[1].Trim().ToLower())
                {
                    case "-exit":
                        // Marks the close as forced so MainWindow_Closing runs Exit instead of
                        // hiding to the tray.
                        forcedExit = true;
                        this.Close();
                        return;
                    case "-restore":
                        Restore();
                        return;
                    case "-minimize":
                        // Hides the window only when it is currently visible; the window stays
                        // alive so a later -restore can show it again.
                        if (this.Visibility == Visibility.Visible)
                        {
                            this.Hide();
                        }

                        return;
                    case "-triggeraction":
                        // Every trigger command needs an argument at index 2 and silently does
                        // nothing without one.
                        if (args.Length > 2)
                        {
                            string parameters = args[2].Trim();
                            Model.PluginManager.TriggerAction(parameters);
                        }

                        return;
                    case "-triggerinput":
                        if (args.Length > 2)
                        {
                            string parameters = args[2].Trim();
                            // Input commands are tagged with the CLI type as their source; a plain
                            // trigger is sent as a short press.
                            Model.PluginManager.TriggerInput(parameters, typeof(CLI), PressType.Short);
                        }

                        return;
                    case "-triggerinputpress":
                        if (args.Length > 2)
                        {
                            string parameters = args[2].Trim();
                            Model.PluginManager.TriggerInputPress(parameters, typeof(CLI));
                        }

                        return;
                    case "-triggerinputrelease":
                        if (args.Length > 2)
                        {
                            string parameters = args[2].Trim();
                            Model.PluginManager.TriggerInputRelease(parameters, typeof(CLI));
                        }

                        return;
                    case "-switchgame":
                        if (args.Length > 2)
                        {
                            string gamename = args[2].Trim();
                            // Game codes match case-insensitively. The switch is skipped when no
                            // game matches or when the matched game is already active, so a
                            // repeated -switchgame does not restart the managers.
                            var gametoLoad = Model.SupportedGames.FirstOrDefault(i =>
                                i.Code.Equals(gamename, StringComparison.InvariantCultureIgnoreCase));
                            if (gametoLoad != null && (!gametoLoad.IsActive))
                            {
                                ChangeGame(gametoLoad);
                            }
                        }

                        return;
                }
            }

            // Default path: show, restore the remembered state and bring the window to the front.
            this.Show();
            this.WindowState = m_storedWindowState;
            this.Activate();
        }

        internal void EnableReplayControls()
        {
            replaycontrols.IsEnabled = true;
        }

        /// <summary>
        /// Start loading all data
        /// </summary>
        private async void LoadData()
        {
            // InitModel must finish first, because LoadLicense and the game lookup below read
            // Model and Configuration.Games.
            await InitModel();
            LoadLicense();

            // Prefers the last game saved by ChangeGame and falls back to the first configured
            // game.
            var gametoLoad = Configuration.Games.FirstOrDefault(i => i.Code == SimHubWPF.Properties.Settings.Default.LastGame)
                             ?? Configuration.Games.FirstOrDefault();

            if (!LicenseManager.IsValid)
            {
                // Unlicensed startup: after 6 s, fade the nag overlay from its current opacity to
                // 0 over 1 s on the UI thread, then hide it so it stops covering the UI.
                Task.Delay(6000).ContinueWith(a =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        DoubleAnimation newStoryboard = new DoubleAnimation();

                        newStoryboard.From = nagBackground.Opacity;
                        newStoryboard.To = 0;
                        newStoryboard.Duration = new Duration(System.TimeSpan.FromSeconds(1));
                        newStoryboard.Completed += (s, e) =>
                        {
                            this.nagBackground.Visibility = Visibility.Hidden;
                        };
                        nagBackground.BeginAnimation(UIElement.OpacityProperty, newStoryboard);
                    });
                });
            }

            // Runs the first game load on a worker thread. ChangeGame marshals every UI change
            // itself and waits for it, so the window stays responsive while the managers start.
            await Task.Run(() =>
            {
                var game = GetCurrentGame();
                // A game whose process is already running wins over the saved one; GetCurrentGame
                // returns null when auto-switch is off or the license is invalid.
                ChangeGame(game ?? gametoLoad);

                // The timers were created with the window on the UI thread, so their ticks run
                // there even though they are wired up from this worker.
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                dispatcherTimer.Interval = TimeSpan.FromSeconds(0.5);
                dispatcherTimer.IsEnabled = true;
                autodetectTimer.Tick += autodetectTimer_Tick;
                autodetectTimer.Interval = TimeSpan.FromSeconds(4);
                autodetectTimer.IsEnabled = true;

                try
                {
                    // If the process-start watcher cannot start, the exception is swallowed and
                    // autodetectTimerDefaultState stays true, so the timer keeps polling every 4 s
                    // instead.
                    MonitorForProcessToStart();
                    autodetectTimerDefaultState = false;
                }
                catch
                {
                }
            });
        }

        internal void LoadLicense()
        {
            // Applies the stored license text; a missing name is shown as "UNLICENSED".
            LicenseManager.SetKey(SimHubWPF.Properties.Settings.Default.License);
            Model.LicensedTo = LicenseManager.LicensedTo ?? "UNLICENSED";
            Model.IsValidLicense = LicenseManager.IsValid;
            // Collapses the nag row on the UI thread and waits, because LoadLicense is also called
            // from code that may run off the UI thread.
            if (Model.IsValidLicense)
              Dispatcher.InvokeAsync((Action)(() =>
              {
                  grdmain.RowDefinitions[2].MaxHeight = 0;
                  grdmain.RowDefinitions[2].MinHeight = 0;
                  grdmain.RowDefinitions[2].Height = new GridLength(0);
              })).Wait();
        }

        private void autodetectTimer_Tick(object sender, EventArgs e)
        {
            // Disabled first so a slow process scan cannot overlap the next tick.
            autodetectTimer.IsEnabled = false;

            var game = GetCurrentGame();
            // Switches only when a different game is found while another game is already current.
            // After a switch the timer is left off until a process start re-arms it.
            if (game != null)
                if (Model.CurrentGame != null && Model.CurrentGame?.Name != game.Name)
                {
                ChangeGame(game);
                return;
            }

            // Re-arms polling only when no process-start watcher is running (default state true);
            // otherwise the next ProcessStartEvent re-arms it.
            autodetectTimer.IsEnabled = autodetectTimerDefaultState;
        }

        public void MonitorForProcessToStart()
        {
            // WMI creation-event query for new Win32_Process instances, polled at 1 s intervals.
            WqlEventQuery query =
                new WqlEventQuery("__InstanceCreationEvent", new TimeSpan(0, 0, 1),
                    "TargetInstance isa \"Win32_Process\"");
            ManagementEventWatcher watcher = new ManagementEventWatcher();
            watcher.Query = query;
            // The handler runs on a WMI thread, not the UI thread.
            watcher.EventArrived += ProcessStartEvent;
            // Start listening for events
            watcher.Start();
        }

        public void ProcessStartEvent(object sender, EventArrivedEventArgs e)
        {
            // Reads the Name property of the created process from the event's TargetInstance
            // object; any missing step yields null.
            var processname =
                (e.NewEvent?.Properties["TargetInstance"]?.Value as ManagementBaseObject)?.Properties?.Cast<PropertyData>()
                .FirstOrDefault(i => i.Name == "Name")?.Value as string;
            // Frequent helper and system processes are ignored so they do not trigger a full
            // process scan. The lower-cased name is compared against this list.
            string[] unMonitoredProcesseses = { "mscorsvw.exe", "conhost.exe", "ngen.exe", "csc.exe", "dllhost.exe", "StandardCollector.Service.exe", "chrome.exe", "svchost.exe" };
            if (unMonitoredProcesseses.Contains(processname?.ToLower()))
                return;
            // Arms the auto-detect timer so its next tick, on the UI thread, rescans running
            // processes for a supported game.
            autodetectTimer.IsEnabled = true;
        }

        /// <summary>
        /// Get current game
        /// </summary>
        /// <returns></returns>
        public SupportedGameManager GetCurrentGame()
        {
            // Returns null for "no change" in three cases: auto-switch is off, the license is
            // invalid, or the current game is still running.
            if (Model.AutoSwitchGame && LicenseManager.IsValid)
            {
                // Snapshot of all processes. ProcessName has no ".exe" suffix, and the configured
                // names are compared against it case-insensitively.
                var processes = Process.GetProcesses();
                try
                {
                    var candidateGames = Model.SupportedGames.ToList();

                    if (Model.CurrentGame != null)
                    {
                        // The current game is put first in a copy of the list, so the shared
                        // SupportedGames collection is not changed.
                        candidateGames.Insert(0, Model.CurrentGame);
                        foreach (var pname in Model.CurrentGame.ProcessNames)
                        {
                            if (processes.Any(i => i.ProcessName.Equals(pname, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // The current game's process is still running, so the method keeps
                                // it even if another supported game is also running.
                                return null;
                            }
                        }
                    }

                    // First match in list order wins. For example, if two supported games are both
                    // running, the one listed earlier in SupportedGames is returned.
                    foreach (SupportedGameManager manager in candidateGames)
                    {
                        foreach (var pname in manager.ProcessNames)
                        {
                            if (processes.Any(i => i.ProcessName.Equals(pname, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                return manager;
                            }
                        }
                    }
                }
                finally
                {
                    // Every Process object from the snapshot is disposed, including on the early
                    // returns.
                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Static so the static LoadWpfSettingsControl and the rest of the window share the manager
        /// that ChangeGame last created.
        /// </summary>
        public static PluginManager PluginManager { get; private set; }

        /// <summary>
        /// Get current game manager
        /// </summary>
        public IGameManager GameManager { get; private set; }

        /// <summary>
        /// Get main model
        /// </summary>
        internal MainModel Model
        {
            // Property getter returning the backing field; the setter below keeps the UI binding
            // in step with it.
            get => _model;
            set
            {
                _model = value;
                // The setter can run on a worker thread, so the DataContext is set on the
                // dispatcher and the setter waits until it has been applied.
                this.Dispatcher.InvokeAsync((Action)(() =>
                {
                    this.DataContext = value;
                })).Wait();
            }
        }

        /// <summary>
        /// Get or set windows startup settings
        /// </summary>
        private bool RegisterInStartup
        {
            // True when a "SimHub" value exists under the current user's Run key; read errors are
            // logged and treated as false.
            get
            {
                try
                {
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                        true);
                    return rk.GetValue("SimHub") != null;
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Can't get windows startup status :" + ex.ToString());
                    return false;
                }
            }
            // True writes the entry assembly path under "SimHub" in the Run key, and false deletes
            // that value only when it exists. Registry errors are logged, not thrown.
            set
            {
                try
                {
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                        true);
                    if (value)
                    {
                        rk.SetValue("SimHub", Assembly.GetEntryAssembly().Location);
                    }
                    else
                    {
                        if (rk.GetValue("SimHub") != null)
                        {
                            rk.DeleteValue("SimHub");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Can't set windows startup status :" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Change current game to the specified
        /// </summary>
        /// <param name="game"></param>
        public  void ChangeGame(SupportedGameManager game)
        {
            // Blocks all input at Send priority and waits, so the user cannot touch controls while
            // they are torn down and rebuilt.
            Dispatcher.InvokeAsync((Action)(() =>
            {
                IsEnabled = false;
            }),DispatcherPriority.Send).Wait();
             // An empty Background-priority Invoke returns only after the dispatcher has processed
             // queued work of higher priority, such as rendering the disabled state.
             Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() => { }));
             // Only one switch runs at a time; a second caller waits here with the window already
             // disabled.
             lock (Lockobj)
            {
                Logging.Current.Info($"(Re)Starting {game.Code} Game Manager and plugin manager");

                try
                {
                    if (GameManager != null)
                    {
                        Logging.Current.Info($"Stopping old game manager");

                        // The old game manager is stopped before the old plugin manager ends, so
                        // the plugins stop receiving game data first.
                        GameManager.Stop();
                    }

                    if (PluginManager != null)
                    {
                        Dispatcher.InvokeAsync((Action) (() =>
                        {
                            Logging.Current.Info($"Stopping old plugin manager");
                            // End(false) runs on the UI thread because plugins own WPF controls;
                            // false here, compared with true in Exit, marks a restart rather than
                            // an application exit.
                            PluginManager.End(false);
                        }), DispatcherPriority.Send).Wait();
                    }


                    // Exactly one game is left marked active: every game is cleared, then the
                    // target is set.
                    foreach (var g in this.Model.SupportedGames)
                    {
                        g.IsActive = false;
                    }

                    game.IsRunning = false;
                    game.IsPaused = false;
                    game.IsActive = true;

                    Dispatcher.InvokeAsync((Action)(() =>
                    {
                        try
                        {
                            Logging.Current.Info("Creating " + game.Name + " game manager (" +
                                                 game.CurrentReader.Type.ToString() + ")");
                            // The reader type is instantiated by reflection, so it needs a public
                            // parameterless constructor and must implement IGameManager.
                            this.GameManager = Activator.CreateInstance(game.CurrentReader.Type) as IGameManager;
                            this.GameManager.SetGameName(game.Code);
                            // A reader sub-code is passed only for a non-default reader. Index 0,
                            // the first reader, gets null; a reader at index 1 gets its SubCode.
                            this.GameManager.SetReaderSubCode(game.Readers.IndexOf(game.CurrentReader) > 0
                                ? game.CurrentReader.SubCode
                                : null);
                            Logging.Current.Info(GameManager.GameName() + " game manager created");
                            GameManager.MinimumTyreWear = game.CurrentTyreWearMinimum;

                            GameManager.ReplayPath = !this.Model.UseCustomReplayFolder
                                ? "Replays"
                                : this.Model.CustomReplayFolder;

                            // Derives the game status flags from each update. For example, running
                            // true, paused false, replay true gives IsReplay true and IsRunning
                            // false, so IsNotRunning is false.
                            this.GameManager.DataUpdated += (GameData s, IGameManager d) =>
                            {
                                game.IsRunning = !d.GameData.GamePaused && d.GameData.GameRunning && !d.GameData.GameReplay;
                                game.IsReplay = !d.GameData.GamePaused && d.GameData.GameRunning && d.GameData.GameReplay;
                                game.IsPaused = d.GameData.GameRunning && d.GameData.GamePaused;
                                game.IsNotRunning = !game.IsRunning && !game.IsReplay && !game.IsPaused;
                            };
                            // The listener is set only for UDP readers with a positive port;
                            // otherwise the status text is cleared.
                            if (this.GameManager is IUDPGame udpgame && game.CurrentReader.CurrentUdpPort > 0)
                            {
                                Logging.Current.Info("Setting listening UDP to " +
                                                     Math.Min(Math.Max(1, game.CurrentReader.CurrentUdpPort), 65535)
                                                         .ToString());
                                // Clamps the port to 1..65535; 70000 becomes 65535. Because the
                                // check above requires more than 0, the lower bound never changes
                                // a value.
                                udpgame.UDPPort = Math.Min(Math.Max(1, game.CurrentReader.CurrentUdpPort), 65535);
                                Model.ListeningUDPPort =
                                    string.Format(SLoc.GetValue("MainWindowStatusbarListeningPort", "Listening UDP port {0}"),
                                        udpgame.UDPPort);
                                if (this.GameManager is IUDPForward udpForward)
                                {
                                    var targets = game.CurrentReader.GetUdpForwards();
                                    udpForward.UDPForwardTargets = targets;
                                    // The forwarding text is appended to the status line only when
                                    // at least one forward target is set.
                                    if (targets.Count > 0)
                                    {
                                        Logging.Current.Info("Setting UDP forwarding port to " +
                                                             game.CurrentReader.GetUdpForwardString(targets));
                                        Model.ListeningUDPPort +=
                                            " " + string.Format(
                                                SLoc.GetValue("MainWindowStatusbarUDPForwardedTo", "forwarded to {0}"),
                                                game.CurrentReader.GetUdpForwardString(udpForward.UDPForwardTargets));
                                    }
                                }
                            }
                            else
                            {
                                Model.ListeningUDPPort = null;
                            }

                            try
                            {
                                // Each switch returns the replay mode toggle to live.
                                chkLive.IsChecked = true;
                            }
                            catch
                            {
                            }

                            this.GameManager.DetectedInstallPath = game.DetectedInstallPath;
                            var installmanager = game.CurrentReader.GetInstallManager();
                            GameManager.InstallManager = installmanager;

                            gameList.UpdateGameStatus(game, GameManager);
                            // Only plugins that are both enabled and allowed are passed to the new
                            // plugin manager.
                            var pluginstatuses = this.Model.EnabledPlugins
                                .Where(i => i.IsEnabled
                                            && i.Allowed)
                                .Select(i => i.Type).ToList();
                            Logging.Current.Info("Creating plugin manager with plugins : " +
                                                 string.Join(", ", pluginstatuses.Select(i => i.Name)));
                            PluginManager = new PluginManager(this.GameManager, pluginstatuses);
                            PluginManager.WatchDogStarted += PluginManager_WatchDogStarted;
                            // Plugins can launch the game through the same handler as the Start
                            // Game button, called with null arguments.
                            PluginManager.StartGame = () => { StartGame_Click(null, null); };
                            PluginManager.GameStateChanged += this.PluginManager_GameStateChanged;
                        }
                        catch (Exception ex)
                        {
                            Logging.Current.Error("Error while loading game manager", ex);
                            // Rethrows after logging, so the second block below does not run with
                            // a half-built manager.
                            throw;
                        }

                        try
                        {
                            Logging.Current.Info("Loading plugins controls");
                            // Rebuilds every plugin tab and menu entry against the new
                            // PluginManager. This must come after it is created, because plugins
                            // build their controls from it.
                            plugincontrols = this.LoadPluginsControls();
                            GameManager.LocalSpeedUnit = Model.LocalSpeedUnit;
                            GameManager.LeaderBoardGapMode = Model.LeaderBoardGapMode;
                            GameManager.LocalPressureUnit = Model.PressureUnit;
                            GameManager.LocalTemperatureUnit = Model.TemperatureUnit;
                            GameManager.LocalFuelUnit = Model.FuelUnit;
                            // CurrentGame changes only after the controls exist; SetWindowTitle
                            // and later GetCurrentGame calls read it.
                            Model.CurrentGame = game;

                            SetWindowTitle(false);
                            // Persisted immediately, so the next startup's LoadData picks this
                            // game.
                            SimHubWPF.Properties.Settings.Default.LastGame = game.Code;
                            SimHubWPF.Properties.Settings.Default.Save();
                            game.Instance = GameManager;
                            // After each data update, the update interval is set again from the
                            // game's latency.
                            game.Instance.DataUpdated += (GameData s, IGameManager d) =>
                            {
                                game.Instance.UpdateInterval = game.GetLatency();
                            };

                            // Process names are registered before Start so the manager can detect
                            // the game as soon as it starts.
                            GameManager.AddProcessNames(game.ProcessNames);

                            GameManager.Start();
                            // The mappings are read from the new plugin manager's settings, so
                            // each switch rebinds them.
                            Model.InputMappings = PluginManager.Settings.InputActionMapping;
                            Model.EventMappings = PluginManager.Settings.EventActionMapping;
                            // Registers a "ToggleRecord" action that flips the replay mode between
                            // Record and Live.
                            PluginManager.AddAction<DataCorePlugin>("ToggleRecord", (p, a) =>
                            {
                                Model.ReplayMode = Model.ReplayMode == ReplayModes.Record
                                    ? ReplayModes.Live
                                    : ReplayModes.Record;
                            });

                            Model.PluginManager = PluginManager;
                            carSettings.DataContext = GameManager?.CarManager;
                            settingsPanel.SetSystemInfosContent(PluginManager.GetPlugin<SystemInfosProvider>().GetWPFSettingsControl(PluginManager));
                            // Re-enables the window only when everything succeeded; after an
                            // exception the window stays disabled.
                            IsEnabled = true;
                            EnableReplayControls();
                            LoadDefaultTab();
                        }
                        catch (Exception ex)
                        {
                            Logging.Current.Error("Error while loading game manager", ex);
                            throw;
                        }
                    }), DispatcherPriority.DataBind).Wait();

                    // Runs outside the dispatcher operation, after the old managers' objects were
                    // released.
                    MemoryHelper.MinimizeMemory();
                    Logging.Current.Info("Game successfully loaded");
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while loading game manager", ex);
                }
            }
        }

        private void LoadDefaultTab()
        {
            try
            {
                // Runs once, and only after the menu is loaded and the plugin controls exist. If
                // it fails, the exception is swallowed and isFirstLoad stays true, so the next
                // call retries.
                if (isFirstLoad && HamburgerMenuControl.IsLoaded && plugincontrols != null)
                {
                    if (Model.StartMode == StartMode.RestoreLast)
                    {
                        if (!string.IsNullOrWhiteSpace(SimHubWPF.Properties.Settings.Default.LastTabShown))
                        {
                            // Finds the saved tab by MenuName; SaveSettings wrote that name, or an
                            // empty string when the selection was not a menu item.
                            var lastmenu = HamburgerMenuControl.Items.OfType<HamburgerMenuGlyphItemMaterial>().FirstOrDefault(i =>
                                i.MenuName == SimHubWPF.Properties.Settings.Default.LastTabShown);
                            if (lastmenu != null)
                            {
                                HamburgerMenuControl.SelectedItem = lastmenu;
                            }
                        }
                    }
                    else if (Model.StartMode == StartMode.SpecificPlugin)
                    {
                        var plugin = Model.StartupPlugin;
                        // The startup plugin is matched by the full type name used as the key in
                        // plugincontrols. The stored value may be a menu item, a tab or a control.
                        if (plugincontrols.Any(i => i.Key.FullName == plugin))
                        {
                            var plugincontrol = plugincontrols.FirstOrDefault(i => i.Key.FullName == plugin);
                            if (plugincontrol.Value != null)
                            {
                                HamburgerMenuControl.SelectedItem = plugincontrol.Value;
                            }
                        }
                    }

                    // Falls back to the first menu item when nothing matched.
                    if (HamburgerMenuControl.SelectedIndex == -1)
                    {
                        HamburgerMenuControl.SelectedIndex = 0;
                    }

                    // Shows the selected page; without this the Loading placeholder would remain.
                    HamburgerMenuControl.Content = HamburgerMenuControl.SelectedItem;
                    isFirstLoad = false;
                }
            }
            catch
            {
            }
        }

        private void PluginManager_WatchDogStarted(object sender, EventArgs e)
        {
            // Attaches passively to this process, waiting up to 5000 ms, and records each managed
            // thread's stack as "Type.Method" strings, with null for frames that have no method.
            // The result is logged as JSON when the plugin watchdog fires.
            var watchLog = new Dictionary<int, string[]>();
            var processId = Process.GetCurrentProcess().Id;

            const int ATTACH_TIMEOUT = 5000; // ms
            using (var dataTarget = Microsoft.Diagnostics.Runtime.DataTarget.AttachToProcess(processId, ATTACH_TIMEOUT,
                       Microsoft.Diagnostics.Runtime.AttachFlag.Passive))
            {
                foreach (var version in dataTarget.ClrVersions)
                {
                    var runtime = version.CreateRuntime();

                    foreach (var thread in runtime.Threads)
                    {
                        watchLog.Add(thread.ManagedThreadId,
                            thread.StackTrace.Select(f =>
                            {
                                if (f.Method != null)
                                    return $"{f.Method.Type.Name}.{f.Method.Name}";
                                return null;
                            }).ToArray());
                    }
                }
            }

            Logging.Current.Info("[WatchDog] Stacks dump : \r\n" + watchLog.ToJson());
        }

        private Dictionary<Type, object> LoadPluginsControls()
        {
            // Rebuilds the generated UI from the current plugins. It first removes items from the
            // previous build, recognised by the "auto" tag or IsDynamic, and remembers the
            // selected tab indices so they can be restored.
            var controlsDictionnary = new Dictionary<Type, object>();
            var globalsettings = new ObservableCollection<GroupedSettingsModel>();
            var pluginssindex = pluginsTab.SelectedIndex;
            //Remove old plugin controls
            foreach (SHTabItem oldcontrol in pluginsTab.Items.Cast<SHTabItem>().Where(i => i.Tag as string == "auto")
                         .ToList())
            {
                pluginsTab.Items.Remove(oldcontrol);
            }

            var controlsindex = controlsTab.SelectedIndex;
            //Remove old plugin controls
            foreach (SHTabItem oldcontrol in controlsTab.Items.Cast<SHTabItem>().Where(i => i.Tag as string == "auto")
                         .ToList())
            {
                controlsTab.Items.Remove(oldcontrol);
            }

            var menuitems = HamburgerMenuControl.ItemsSource as HamburgerMenuItemCollection;
            //Remove old plugin controls
            foreach (HamburgerMenuGlyphItemMaterial oldcontrol in HamburgerMenuControl.ItemsSource
                         .OfType<HamburgerMenuGlyphItemMaterial>().Where(i => i.IsDynamic).ToList())
            {
                menuitems.Remove(oldcontrol);
            }

            var menucontrols = new List<HamburgerMenuGlyphItemMaterial>();
            var tabcontrols = new List<SHTabItem>();

            // A plugin that implements several interfaces is handled in this order: main tabs,
            // then grouped settings (which end its turn), then a main menu entry or, failing that,
            // a plugin settings tab.
            foreach (IPlugin plugin in PluginManager.Plugins)
            {
                if (plugin is IMainTabControl multiMainControlPlugin)
                {
                    foreach (var newtab in multiMainControlPlugin.GetTabsControls())
                    {
                        // Tabs aimed at the settings menu are skipped here.
                        if (newtab.target == SettingscontrolTarget.SettingsMenu)
                        {
                            continue;
                        }
                        if ((newtab.Control != null))
                        {
                            var tab = new SHTabItem();
                            tab.Header = newtab.Title;
                            tab.Content = newtab.Control;
                            // The Tag briefly holds the priority number for sorting below, and is
                            // then replaced with "auto" so the next rebuild can remove the tab.
                            tab.Tag = newtab.Priority;
                            tab.Name = plugin.GetType().Name;
                            tabcontrols.Add(tab);
                            controlsDictionnary[plugin.GetType()] = tab;
                        }
                    }
                }

                if (plugin is IWPFGroupedSettings groupedplugin)
                {
                    // Grouped settings are collected into one "More" tab. When building the
                    // control fails it returns null, no continue happens, and the plugin falls
                    // through to the menu and tab checks below.
                    var controlSettings = LoadWpfSettingsControl(plugin);
                    if (controlSettings != null)
                    {
                        var item = new GroupedSettingsModel()
                        {
                            Title = PluginFinder.GetName(plugin),
                            Control = controlSettings
                        };
                        globalsettings.Add(item);
                        // The dictionary keeps the last object recorded for each plugin type.
                        controlsDictionnary[plugin.GetType()] = item.Control;
                        continue;
                    }
                }

                if (plugin is IMainMenu mmd)
                {
                    var controlsettingsmmd = (plugin as IWPFSettings).GetWPFSettingsControl(PluginManager);
                    if (controlsettingsmmd != null)
                    {
                        // A missing icon name defaults to "Usb".
                        var iconkind = Enum.Parse(typeof(PackIconMaterialKind), mmd.IconName ?? "Usb") ?? 0;
                        var item1 = new HamburgerMenuGlyphItemMaterial()
                        {
                            Label = PluginFinder.GetName(plugin),
                            Tag = controlsettingsmmd,
                            Position = (plugin as IMainMenu).Priority + 10,
                            IconKind = (PackIconMaterialKind)iconkind,
                            IconImage = (plugin as IMainMenu).PictureIcon,
                            IsDynamic = true,
                            MenuName = plugin.GetType().FullName.Replace(".", "_")
                        };
                        controlsDictionnary[plugin.GetType()] = item1;
                        menucontrols.Add(item1);
                    }
                }

                else if (plugin is IWPFSettings iw)
                {
                    Control controlsettings = null;
                    try
                    {
                        controlsettings = (plugin as IWPFSettings).GetWPFSettingsControl(PluginManager);
                    }
                    catch (Exception ex)
                    {
                        // A failing plugin settings control is logged in full and reported in a
                        // dialog; no tab is added for that plugin.
                        var error = "An error occured while loading plugin settings control for " +
                                    PluginFinder.GetName(plugin) +
                                    ": " + ex.ToString();
                        Logging.Current.Error(error);
                        MessageBox.Show(
                            "An error occured while loading plugin settings control for " +
                            PluginFinder.GetName(plugin) +
                            "(see logs for details)", "Plugin error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    if (controlsettings != null)
                    {
                        var item = new SHTabItem()
                        {
                            Header = PluginFinder.GetName(plugin),
                            Content = controlsettings,
                            Tag = "auto"
                        };
                        controlsDictionnary[plugin.GetType()] = item;
                        pluginsTab.Items.Add(item);
                    }
                }
            }

            // Tabs are added in ascending priority; for example priorities 5, 1, 3 end up in the
            // order 1, 3, 5.
            foreach (SHTabItem contol in tabcontrols.OrderBy(i => (int)i.Tag))
            {
                contol.Tag = "auto";
                controlsTab.Items.Add(contol);
            }

            // Items are inserted at index 2 in descending order, so the final order is ascending.
            // For positions 15 and 12, 15 goes in first and 12 then pushes it to index 3, giving
            // 12, 15 after the first two fixed items.
            foreach (HamburgerMenuGlyphItemMaterial contol in menucontrols.OrderByDescending(i => i.Position).ToList())
            {
                menuitems.Insert(2, contol);
            }

            // The grouped "More" tab, when any grouped settings exist, is added after every
            // per-plugin tab.
            if (globalsettings != null && globalsettings.Any())
            {
                var item = new SHTabItem();
                item.Tag = "auto";
                item.Header = SLoc.GetValue("MoreTab");
                item.Content = new GroupedSettings();
                pluginsTab.Items.Add(item);
                ((item.Content as GroupedSettings)).DataContext = globalsettings;
            }

            try
            {
                // The earlier selection is restored only when its index is still inside the
                // rebuilt list.
                if (pluginssindex >= 0 && pluginssindex < pluginsTab.Items.Count)
                    pluginsTab.SelectedIndex = pluginssindex;
            }
            catch
            {
            }

            try
            {
                if (controlsindex >= 0 && controlsindex < controlsTab.Items.Count)
                    controlsTab.SelectedIndex = controlsindex;
            }
            catch
            {
            }

            return controlsDictionnary;
        }

        /// <summary>
        /// Wraps one plugin's settings control build; exceptions are logged and give null, so one
        /// failing plugin does not stop the whole rebuild.
        /// </summary>
        private static Control LoadWpfSettingsControl(IPlugin plugin)
        {
            Control controlsettings = null;
            try
            {
                //Catch error from third parties plugins
                controlsettings = (plugin as IWPFSettings).GetWPFSettingsControl(PluginManager);
            }
            catch (Exception ex)
            {
                Logging.Current.Error("An error occured while loading plugin WPF settings control : " + ex.ToString());
            }

            return controlsettings;
        }

        private void ActivateGame_Click(object sender, RoutedEventArgs e)
        {
            // Games are compared by Name; clicking the active game marks the event handled and
            // does nothing more.
            if (Model.CurrentGame.Name !=
                ((sender as FrameworkElement).DataContext as SupportedGameManager).Name)
            {
                ChangeGame((sender as FrameworkElement).DataContext as SupportedGameManager);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Reads the data update rate from the plugin manager and shows it with one
                // decimal, for example 59.94 as "59.9". Errors are swallowed so the timer keeps
                // running.
                if (Model.ShowRefreshRate)
                {
                    var manager = PluginManager;
                    if (manager != null)
                    {
                        var fps = manager.GetPropertyValue("DataCorePlugin.DataUpdateFps");
                        if (fps != null)
                        {
                            Model.RefreshRate = $"{fps:0.0}";
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private async Task<bool> InitModel()
        {
            // Assigned through the property so the DataContext is bound before anything else fills
            // it.
            Model = new MainModel();

            Configuration.GetSoundVolume = () => Model.SoundVolume;
            Configuration.SetSoundVolume = (value) => Model.SoundVolume = value;

            // Plugin discovery starts first and runs while the saved activation file is read on a
            // worker thread.
            Task<List<Type>> pluginsTask = PluginFinder.GetUserPluginsAsync();
            var oldplugins = await Task.Run(() =>
                WoteverCommon.JsonExtensions.FromJsonFile<ObservableCollection<PluginActivation>>(
                    "PluginsData\\PluginsActivation.json"));

            // Plugins are listed by display name.
            Model.EnabledPlugins =
                new ObservableCollection<PluginActivation>((await pluginsTask).Select(i => new PluginActivation()
                {
                    Name = PluginFinder.GetName(i),
                    Author = PluginFinder.GetAuthor(i),
                    Description = PluginFinder.GetDescription(i),
                    IsCertified = PluginFinder.IsCertified(i),
                    ClassName = i.FullName,
                    Type = i
                }).OrderBy(i => i.Name));

            foreach (var item in Model.EnabledPlugins)
            {
                // With no saved activation data, such as on a first run, every plugin is enabled.
                if (oldplugins == null || oldplugins.Count == 0)
                {
                    item.IsEnabled = true;
                    item.CleanDirty();
                    continue;
                }

                // A plugin counts as known when its full class name or its last segment matches a
                // saved entry; for example "A.B.Foo" matches a saved "C.Foo".
                bool isnew = !oldplugins.Any(i =>
                    i.ClassName == item.ClassName || i.ClassName.Split('.').Last() == item.ClassName.Split('.').Last());

                // New plugins are enabled automatically, asked about in a Yes/No dialog, or, when
                // they carry NoAutoEnablePluginAttribute, left disabled by the fallback below
                // because they have no saved entry.
                if (isnew && item.Type.GetCustomAttribute<AutoEnablebyDefaultPluginAttribute>() != null)
                {
                    item.IsEnabled = true;
                }
                else if (isnew &&
                         item.Type.GetCustomAttribute<NoAutoEnablePluginAttribute>() == null)
                {
                    item.IsEnabled = MessageBox.Show(
                                         string.Format(SLoc.GetValue("NewPluginDetectedMessage"),
                                             item.Name), SLoc.GetValue("NewPluginDetectedTitle"),
                                         MessageBoxButton.YesNo) ==
                                     MessageBoxResult.Yes;
                }
                else
                {
                    item.IsEnabled = oldplugins.Any(i =>
                        (i.ClassName == item.ClassName || i.ClassName.Split('.').Last() == item.ClassName.Split('.').Last()) && i.IsEnabled);
                }

                // Clearing the dirty flag keeps ApplySettings from treating this initial state as
                // a user change and restarting the managers.
                item.CleanDirty();
            }

            Model.SupportedGames = new ObservableCollection<SupportedGameManager>();

            Model.Version = App.Version;
            Model.StartWithWindows = RegisterInStartup;
            Model.StartMinimized = SimHubWPF.Properties.Settings.Default.StartMinimized;
            Model.MinimizeInTray = SimHubWPF.Properties.Settings.Default.MinimizeInTray;
            Model.AdvancedLogging = SimHubWPF.Properties.Settings.Default.AdvancedLogging;
            Model.AutoSwitchGame = SimHubWPF.Properties.Settings.Default.AutoDetectGame;
            Model.ShowRefreshRate = SimHubWPF.Properties.Settings.Default.ShowRefreshRate;
            Model.DevelopperMode = SimHubWPF.Properties.Settings.Default.Developper;
            Model.UseMphAsLocal = SimHubWPF.Properties.Settings.Default.UseMphAsLocal;
            Model.PressureUnit = (LocalPressureUnit)SimHubWPF.Properties.Settings.Default.LocalPressureUnit;
            Model.TemperatureUnit =
                (LocalTemperatureUnit)SimHubWPF.Properties.Settings.Default.LocalTemperatureUnit;
            Model.UIScalePercent = SimHubWPF.Properties.Settings.Default.UIScale;
            Model.StartMode = (StartMode)SimHubWPF.Properties.Settings.Default.StartMode;
            Model.StartupPlugin = SimHubWPF.Properties.Settings.Default.StartupPlugin;
            Model.FuelUnit = (LocalFuelUnit)SimHubWPF.Properties.Settings.Default.LocalFuelUnit;
            Model.LeaderBoardGapMode =
                (LeaderBoardGapMode)SimHubWPF.Properties.Settings.Default.LeaderBoardGapMode;

            // Non-certified plugins are allowed regardless of the saved setting.
            Model.AllowNonCertified = true;

            Model.EnableWebPluginSync = SimHubWPF.Properties.Settings.Default.EnableWebPluginSync;
            Model.UseATBestWhenNoSessionBest = SimHubWPF.Properties.Settings.Default.UseATBestWhenNoSessionBest;
            PersistantTrackerPlugin.UseATBestWhenNoSessionBest = SimHubWPF.Properties.Settings.Default.UseATBestWhenNoSessionBest;
            // Applies the saved High or Normal priority to this process before the games load.
            SetProcessPriority();

            Model.SupportedGames = Configuration.Games;

            Model.RefreshShownGames();
            Model.Theme = new ThemeModel();

            // Hooks closing here, after the model exists, because MainWindow_Closing reads
            // settings and may call Exit.
            this.Closing += MainWindow_Closing;

            // Runs without waiting; the result only sets the update flags on the model.
            CheckNewVersion();
            return true;
        }

        /// <summary>
        /// Sets the whole process to High or Normal priority from the saved HigherPriority setting;
        /// it is public static so other code can reapply it.
        /// </summary>
        public static void SetProcessPriority() => Process.GetCurrentProcess().PriorityClass = SimHubWPF.Properties.Settings.Default.HigherPriority ? ProcessPriorityClass.High : ProcessPriorityClass.Normal;

        private void CheckNewVersion()
        {
            try
            {
                using (WebClient wc =
                       new WebClient())
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // The reply is expected as "version|download url". Any failure,
                            // including a reply with no '|', is swallowed and leaves the update
                            // flags unset.
                            wc.DownloadStringTaskAsync(new Uri("https://dashproduct.example/latest.txt"))
                                .ContinueWith(r =>
                                {
                                    try
                                    {
                                        var s = r.Result;
                                        string versionstring = s.Split('|')[0];
                                        newVersionURI = new Uri(s.Split('|')[1]);

                                        // Versions are compared as strings. For a beta build (its
                                        // version contains 'b'), a release equal to the part
                                        // before 'b' counts as newer, so "9.0" is offered to
                                        // "9.0b3". A non-beta build needs a strictly greater
                                        // string.
                                        if (App.Version.Contains("b"))
                                        {
                                            var versionNumber =
                                                App.Version.Split('b').First();
                                            if (versionstring.CompareTo(versionNumber) >= 0)
                                            {
                                                Model.UpdateAvailable = true;
                                                Model.NewVersion = versionstring;
                                            }
                                        }
                                        else if (versionstring.CompareTo(App.Version) > 0)
                                        {
                                            Model.UpdateAvailable = true;
                                            Model.NewVersion = versionstring;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                });
                        }
                        catch
                        {
                        }
                    });
                }
            }
            catch
            {
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With close-to-tray on, closing only hides the window unless forcedExit is set by the
            // tray menu or -exit.
            if (SimHubWPF.Properties.Settings.Default.CloseInTray && !forcedExit)
            {
                this.Hide();
                e.Cancel = true;
            }
            else
                Exit();
        }

        private void Exit()
        {
            // Runs once even if session ending and window closing both call it.
            if (!isexiting)
            {
                isexiting = true;
                Logging.Current.Info("Application exit");

                // Settings are saved before the managers stop, so they are written even if
                // stopping fails.
                SaveSettings();
                SimHub.Plugins.Configuration.SaveSettings();
                this.Visibility = Visibility.Collapsed;
                myNotifyIcon.Visibility = Visibility.Hidden;
                Logging.Current.Info("Stopping game manager");
                GameManager.Stop();

                Logging.Current.Info("Stopping plugin manager");
                PluginManager.End(exit: true);
                Logging.Current.Info("Performance dump");
                // Logs each profiled entry's call count, total time and time per call; for example
                // 10 calls over 25 ms gives 2.500 ms/call.
                foreach (var perf in PerfProfiler.GetPerfs())
                {
                    Logging.Current.Info(perf.Key + "\t" + perf.Value.Calls + "calls\t" + perf.Value.Time +
                                         "ms\t" + perf.Value.Calls +
                                         "calls\t" + (perf.Value.Time / perf.Value.Calls).ToString("0.000") +
                                         "ms/call");
                }
                Logging.Current.Info("Final Exit");
                // Kill ends the process at once, so the log line above is the last action.
                Process.GetCurrentProcess().Kill();
            }
        }

        private void myNotifyIcon_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void myNotifyIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            // Overlapping clicks are dropped instead of queued. Both branches show, restore and
            // activate the window the same way.
            if (Monitor.TryEnter(restoreLock))
            {
                try
                {
                    if (Visibility == Visibility.Visible && IsLoaded)
                    {
                        this.Show();
                        this.WindowState = this.m_storedWindowState;
                        this.Focus();
                        this.Activate();
                    }
                    else
                    {
                        this.Show();
                        this.WindowState = this.m_storedWindowState;
                        this.Focus();
                        this.Activate();

                    }
                }
                finally
                {
                    Monitor.Exit(restoreLock); // exit critical section
                }
            }

            // Marks the tray click handled even when the lock was busy.
            e.Handled = true;
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // Minimizing hides to the tray when enabled. Any other state is remembered so restore
            // returns to it, which is why Minimized itself is never stored.
            if (this.WindowState == WindowState.Minimized)
            {
                if (Model.MinimizeInTray)
                    Hide();
            }
            else
                this.m_storedWindowState = WindowState;
        }

        /// <summary>
        /// Runs when the plugin manager reports the game connecting or disconnecting; it updates
        /// the title, the log and the connection flag.
        /// </summary>
        private void PluginManager_GameStateChanged(bool running, PluginManager manager)
        {
            SetWindowTitle(running);
            if (running)
            {
                Logging.Current.Info("Game connected");
            }
            else
            {
                Logging.Current.Info("Game disconnected");
            }

            Model.IsConnected = running;
        }

        private void ApplySettings()
        {
            // A changed plugin activation needs a new plugin manager, so the flags are cleared and
            // the current game is restarted.
            if (Model.EnabledPlugins.Any(i => i.IsDirty))
            {
                foreach (var plugin in Model.EnabledPlugins)
                {
                    plugin.CleanDirty();
                }

                ChangeGame(Model.CurrentGame);
            }

            var gameChanged = false;

            if (Model.CurrentGame?.Instance != null)
            {
                // The replay path is applied to the running instance without a restart.
                Model.CurrentGame.Instance.ReplayPath = !this.Model.UseCustomReplayFolder
                    ? "Replays"
                    : this.Model.CustomReplayFolder;
            }


            if (Model.CurrentGame?.Instance is IUDPGame udpgame)
            {
                // A different configured UDP port needs a restart, because the listener port is
                // set only in ChangeGame.
                if (udpgame.UDPPort != Model.CurrentGame.CurrentReader.CurrentUdpPort)
                {
                    ChangeGame(Model.CurrentGame);
                    gameChanged = true;
                }
            }

            // A reader change, where the running instance type no longer matches the selected
            // reader, also needs a restart.
            if (!gameChanged && Model.CurrentGame != null &&
                Model.CurrentGame.Instance.GetType() != Model.CurrentGame.CurrentReader.Type)
            {
                ChangeGame(Model.CurrentGame);
                gameChanged = true;
            }

            if (!gameChanged && Model.CurrentGame?.Instance is IUDPForward udpForward)
            {
                var newForwards = udpForward.UDPForwardTargets;
                var oldForwards = Model.CurrentGame.CurrentReader.GetUdpForwards();

                // Forward targets are compared through their string form; any difference restarts
                // the game.
                if (Model.CurrentGame.CurrentReader.GetUdpForwardString(newForwards) !=
                    Model.CurrentGame.CurrentReader.GetUdpForwardString(oldForwards))
                {
                    ChangeGame(Model.CurrentGame);
                    gameChanged = true;
                }
            }

            // When no restart happened, the units and tyre wear minimum are pushed to the running
            // instance directly; a restart already applies them.
            if (!gameChanged && Model.CurrentGame != null)
            {
                Model.CurrentGame.Instance.LocalSpeedUnit = Model.LocalSpeedUnit;
                Model.CurrentGame.Instance.LocalPressureUnit = Model.PressureUnit;
                Model.CurrentGame.Instance.LocalTemperatureUnit = Model.TemperatureUnit;
                Model.CurrentGame.Instance.LocalFuelUnit = Model.FuelUnit;
                Model.CurrentGame.Instance.LeaderBoardGapMode = Model.LeaderBoardGapMode;
                Model.CurrentGame.Instance.MinimumTyreWear = Model.CurrentGame.CurrentTyreWearMinimum;
            }

            Model.RefreshShownGames();
            // SaveSettings runs after the restarts, so it records the state that is now running.
            SaveSettings();
        }

        private void SaveSettings()
        {
            // Writes or removes the Run registry entry to match the model.
            RegisterInStartup = Model.StartWithWindows;
            SimHubWPF.Properties.Settings.Default.PaneOpened = HamburgerMenuControl.IsPaneOpen;
            SimHubWPF.Properties.Settings.Default.AdvancedLogging = Model.AdvancedLogging;
            SimHubWPF.Properties.Settings.Default.StartMinimized = Model.StartMinimized;
            SimHubWPF.Properties.Settings.Default.MinimizeInTray = Model.MinimizeInTray;
            SimHubWPF.Properties.Settings.Default.ShowRefreshRate = Model.ShowRefreshRate;
            SimHubWPF.Properties.Settings.Default.AutoDetectGame = Model.AutoSwitchGame;
            SimHubWPF.Properties.Settings.Default.Developper = Model.DevelopperMode;
            SimHubWPF.Properties.Settings.Default.UseMphAsLocal = Model.UseMphAsLocal;
            SimHubWPF.Properties.Settings.Default.LocalPressureUnit = (int)Model.PressureUnit;
            SimHubWPF.Properties.Settings.Default.LocalTemperatureUnit = (int)Model.TemperatureUnit;
            SimHubWPF.Properties.Settings.Default.LeaderBoardGapMode = (int)Model.LeaderBoardGapMode;
            SimHubWPF.Properties.Settings.Default.LocalFuelUnit = (int)Model.FuelUnit;
           SimHubWPF.Properties.Settings.Default.AllowNonCertified = Model.AllowNonCertified;
            SimHubWPF.Properties.Settings.Default.UIScale = Model.UIScalePercent;
            SimHubWPF.Properties.Settings.Default.StartMode = (int)Model.StartMode;
            SimHubWPF.Properties.Settings.Default.StartupPlugin = Model.StartupPlugin;
            SimHubWPF.Properties.Settings.Default.UseATBestWhenNoSessionBest = Model.UseATBestWhenNoSessionBest;

            var lastmenu = (this.HamburgerMenuControl.SelectedItem as HamburgerMenuGlyphItemMaterial)?.MenuName;
            // Saves an empty string when the selected item is not a menu item; LoadDefaultTab
            // ignores blank values.
            SimHubWPF.Properties.Settings.Default.LastTabShown = lastmenu ?? string.Empty;
            PersistantTrackerPlugin.UseATBestWhenNoSessionBest =
                Model.UseATBestWhenNoSessionBest;
            // Writes the plugin activation list that InitModel reads back on the next start.
            WoteverCommon.JsonExtensions.ToJsonFile(Model.EnabledPlugins, "PluginsData\\PluginsActivation.json");
            SimHubWPF.Properties.Settings.Default.Save();

        }

        private void SetWindowTitle(bool running)
        {
            // InvokeAsync is not awaited, so the title can be updated from any thread without
            // blocking the caller.
            this.Dispatcher.InvokeAsync((() =>
            {
                this.Title =
                    $"{"SimHub"} - {(Model.CurrentGame?.NameAndReader ?? "Loading")} - {(running ? WelraLix.SLoc.GetValue("GameConnected") : WelraLix.SLoc.GetValue("GameDisconnected"))}";
            }));
        }

        /// <summary>
        /// Loads license from a file
        /// </summary>
        private async void btnLoadLicense_Click(object sender, RoutedEventArgs e)
        {
            // Thin wrapper around LoadLicenseFromfile; nothing in it is awaited.
            LoadLicenseFromfile();
        }

        public void LoadLicenseFromfile()
        {
            // Lets the user pick a .lic file or a .zip archive.
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".lic";
            dlg.Filter = "License file|*.lic;*.zip";
            var result = dlg.ShowDialog();

            if (result == true)
            {
                var filename = dlg.FileName;
                // From a zip, only the first entry whose extension is exactly ".lic" is read and
                // applied. A zip without one leaves the stored license unchanged, and the result
                // message then reflects the previous license.
                if (filename.ToLower().EndsWith(".zip"))
                {
                    using (ZipArchive archive = ZipFile.Open(filename, ZipArchiveMode.Read))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            if (Path.GetExtension(entry.Name).Equals(".lic"))
                            {
                                using (StreamReader reader = new StreamReader(entry.Open()))
                                {
                                    var license = reader.ReadToEnd();
                                    SimHubWPF.Properties.Settings.Default.License = license;
                                    SimHubWPF.Properties.Settings.Default.Save();
                                    LoadLicense();
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any other file's full text is stored as the license.
                    SimHubWPF.Properties.Settings.Default.License = File.ReadAllText(filename);
                    SimHubWPF.Properties.Settings.Default.Save();
                    LoadLicense();
                }


                // The result is read from LicenseManager after LoadLicense, so it reports whether
                // the stored key is valid.
                if (LicenseManager.IsValid)
                {
                    System.Windows.MessageBox.Show(
                        "Thanks for your support to the SimHub project, \r\nI hope you will enjoy it.\r\n\r\nAlex Doe",
                        "SimHub");
                }
                else
                {
                    System.Windows.MessageBox.Show("Something went wrong while loading the license", "SimHub");
                }
            }
        }

        private void StartGame_Click(object sender, RoutedEventArgs e)
        {
            // Also used as the plugin StartGame callback, with null arguments; it needs a current
            // game with a launcher.
            Model.CurrentGame.Launcher.Launch();
        }

        private void sbNewVersion_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the download address from the version check; before that reply arrives the
                // address is null and the error is swallowed.
                Process.Start(newVersionURI.ToString());
            }
            catch
            {
            }
        }

        private void discord_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens a fixed invite address in the default browser; launch errors are ignored.
                Process.Start("https://discord.gg/INVITE_CODE");
            }
            catch
            {
            }
        }

        private void ButtonDonate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current version is appended to the license page address.
                Process.Start("https://www.dashproduct.example/get-a-license/?from=v" + App.Version);
            }
            catch
            {
            }
        }

        private void HamburgerMenuControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Leaving the settings page applies and saves its changes.
            if (HamburgerMenuControl.Content == settings && e.ClickedItem != settings)
            {
                ApplySettings();
            }

            // Shows the clicked item when it belongs to the main items; any other click selects
            // and shows the first menu item.
            if (HamburgerMenuControl.Items.Cast<object>().Any(i => i == e.ClickedItem))
            {
                HamburgerMenuControl.Content = e.ClickedItem;
            }
            else
            {
                HamburgerMenuControl.SelectedItem =
                    HamburgerMenuControl.Items.OfType<HamburgerMenuGlyphItemMaterial>().FirstOrDefault();
                HamburgerMenuControl.Content = HamburgerMenuControl.SelectedItem;
            }
        }

        /// <summary>
        /// Binds the game list to the main model once it has loaded.
        /// </summary>
        private void GameList_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).DataContext = Model;
        }

        private void gameList_ChangeGame(object sender, SupportedGameManager e)
        {
            ChangeGame(e);
        }

        private void SettingsPanel_ApplySettings(object sender, EventArgs e)
        {
            ApplySettings();
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the PluginSdk folder next to the working directory; errors are ignored.
                Process.Start(new DirectoryInfo("PluginSdk").FullName);
            }
            catch
            {
            }
        }

        private void replaySpeed_Click(object sender, RoutedEventArgs e)
        {
            if (GameManager != null)
            {
                // The speed is parsed from the menu header text after the first 'x'. For example,
                // a header "x4" gives 4.
                GameManager.ReplaySpeed = uint.Parse((sender as MenuItem).Header.ToString().Split('x')[1]);
            }
        }

        private void wiki_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens a fixed help page in the default browser; errors are ignored.
                Process.Start("https://github.com/sample-author/sample-tools/wiki");
            }
            catch
            {

            }
        }

        private void btnFullSpeed_Click(object sender, RoutedEventArgs e)
        {
            if (Model.CurrentGame != null)
            {
                // Shows the dialog, starts the current game's trial and disables the clicked
                // button, so the trial is started once per click target.
                var win = new FullSpeed();
                Configuration.ShowChildWindowDialog(win, (a) => { });
                Model.CurrentGame.StartTrial();
                (sender as Control).IsEnabled = false;
            }
        }

        private void enableAdmin_Click(object sender, RoutedEventArgs e)
        {
            // The flag is saved before elevation is requested; a failed elevation is only logged
            // as a warning.
            Model.RunAsAdmin = true;
            SimHubWPF.Properties.Settings.Default.Save();
            Configuration.SaveSettings();
            try
            {
                ElevatedRightsManager.Elevate();
            }
            catch (Exception ex)
            {
                Logging.Current.Warn(ex.ToString());
            }
        }

        private async void discardAdminAlert(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation; only an affirmative answer saves the dismissal and hides the
            // banner.
            var result = await this.ShowMessageAsync(SLoc.GetValue("AdministratorPrivilegesTitle"),
                SLoc.GetValue("AdministratorPrivilegesMessage"), MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                SimHubWPF.Properties.Settings.Default.DiscardAdminAlert = true;
                SimHubWPF.Properties.Settings.Default.Save();
                privilegeWarning.Visibility = Visibility.Hidden;
            }
        }

        private void miExitSimHub_CLick(object sender, RoutedEventArgs e)
        {
            // Forces a real exit through Closing even when close-to-tray is on.
            forcedExit = true;
            Close();
        }

        private void miRestoreSimHub_CLick(object sender, RoutedEventArgs e)
        {
            Restore();
        }

        /// <summary>
        /// Shows the window again, reapplies the last non-minimized state and activates it; the
        /// tray menu and the -restore command use it.
        /// </summary>
        public void Restore()
        {
            this.Show();
            this.WindowState = this.m_storedWindowState;
            this.Activate();
        }

        public void ShowCarSettings()
        {
            // Assumes the car settings page is the menu item at index 1.
            HamburgerMenuControl.SelectedIndex = 1;
            HamburgerMenuControl.Content = HamburgerMenuControl.SelectedItem;
        }

        public void ShowArduinoSetup()
        {
            // The menu item must already exist, since First throws otherwise; its name uses the
            // same dot-to-underscore form as LoadPluginsControls, and its Tag must be the plugin's
            // SettingsControlWPF.
            HamburgerMenuControl.SelectedItem = HamburgerMenuControl.ItemsSource.OfType<HamburgerMenuGlyphItemMaterial>()
                .First(i => i.MenuName == typeof(SimHub.Plugins.OutputPlugins.Dash.ArduinoPlugin).FullName.Replace(".", "_"));
            HamburgerMenuControl.Content = HamburgerMenuControl.SelectedItem;
            ((HamburgerMenuControl.SelectedItem as HamburgerMenuGlyphItemMaterial).Tag as SettingsControlWPF).ShowHardwareTab();
        }

        private void miAlwaysOnTop_CLick(object sender, RoutedEventArgs e)
        {
            // Toggles Topmost and mirrors the new value in the menu check mark when the sender is
            // a MenuItem.
            this.Topmost = !this.Topmost;
            if (sender is MenuItem)
                ((MenuItem) sender).IsChecked = this.Topmost;
        }

        private void GameList_ApplyGameSettings(object sender, SupportedGameManager e)
        {
            ApplySettings();
        }

        public double GetScale()
        {
            // Supplies the model's UI scale for the scaled-window interface.
            return Model.UIScale;
        }

        private void myNotifyIcon_PreviewTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
