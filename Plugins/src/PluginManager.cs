using GameReaderCommon;
using SimHub.Plugins.DataPlugins;
using SimHub.Plugins.DataPlugins.DataCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using WoteverCommon;
using static SimHub.Logging;

namespace SimHub.Plugins
{
    /// <summary>
    /// Hosts the plugins over one game manager: fans each game data update out to them, and
    /// holds what they publish (properties, actions, events, inputs) with the mappings that join
    /// an input or an event to an action. Property, action, event and input names are
    /// "PluginTypeName.Name" and are matched case-insensitively.
    /// </summary>
    public class PluginManager
    {
        const string SettingsPath = "PluginsData\\PluginManagerSettings.json";

        /// <summary>
        /// Loaded whatever the activation list says: the window reads both.
        /// </summary>
        internal static readonly Type[] CorePlugins = { typeof(DataCorePlugin), typeof(SystemInfosProvider) };

        static readonly TimeSpan LongPress = TimeSpan.FromMilliseconds(500), WatchDogDelay = TimeSpan.FromSeconds(5);

        readonly List<IPlugin> plugins = new List<IPlugin>();
        readonly ConcurrentDictionary<string, DateTime> pressedInputs = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        readonly Timer watchDog;
        readonly Stopwatch updateClock = new Stopwatch();
        bool watchDogRaised;

        public static PluginManager Instance { get; private set; }

        /// <summary>
        /// Raised after the plugins on every data update of the current plugin manager.
        /// </summary>
        public static event SDataUpdatedDelegate SDataUpdated;

        /// <summary>
        /// Raised once, from a timer thread, when a data update has been running for longer than
        /// the watchdog delay.
        /// </summary>
        public event EventHandler WatchDogStarted;

        public event GameStateChangedDelegate GameStateChanged;

        /// <summary>
        /// Set by the window: launches the current game.
        /// </summary>
        public Action StartGame { get; set; }

        public IGameManager GameManager { get; }

        public IEnumerable<IPlugin> Plugins => plugins;

        public PluginManagerSettings Settings { get; }

        public ConcurrentDictionary<string, GeneratedProperty> GeneratedProperties { get; } = new ConcurrentDictionary<string, GeneratedProperty>(StringComparer.OrdinalIgnoreCase);

        public ConcurrentDictionary<string, GeneratedAction> GeneratedActions { get; } = new ConcurrentDictionary<string, GeneratedAction>(StringComparer.OrdinalIgnoreCase);

        public ConcurrentDictionary<string, GeneratedEvent> GeneratedEvents { get; } = new ConcurrentDictionary<string, GeneratedEvent>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every input seen so far, with the type of its source.
        /// </summary>
        public ConcurrentDictionary<string, Type> GeneratedInputs { get; } = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Creates the core plugins and the given ones, then initialises each; a plugin that fails
        /// either step is logged and left out.
        /// </summary>
        public PluginManager(IGameManager gameManager, List<Type> pluginTypes)
        {
            Instance = this;
            GameManager = gameManager;
            Settings = SettingsPath.FromJsonFile<PluginManagerSettings>() ?? new PluginManagerSettings();
            foreach (var type in CorePlugins.Concat(pluginTypes ?? new List<Type>()).Distinct())
            {
                try
                {
                    var plugin = (IPlugin)Activator.CreateInstance(type);
                    plugin.Init(this);
                    plugins.Add(plugin);
                }
                catch (Exception e)
                {
                    Current.Error("Can't load plugin " + type.FullName, e);
                }
            }

            gameManager.DataUpdated += OnDataUpdated;
            gameManager.GameStateChanged += OnGameStateChanged;
            watchDog = new Timer(CheckWatchDog, null, 1000, 1000);
        }

        public T GetPlugin<T>() => plugins.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Ends every plugin and saves the settings; the game manager's events no longer reach
        /// this manager.
        /// </summary>
        public void End(bool exit)
        {
            watchDog.Dispose();
            GameManager.DataUpdated -= OnDataUpdated;
            GameManager.GameStateChanged -= OnGameStateChanged;
            foreach (var plugin in plugins)
            {
                try { plugin.End(this); }
                catch (Exception e) { Current.Error("Error while ending plugin " + PluginFinder.GetName(plugin), e); }
            }

            SaveSettings();
            Current.Info(exit ? "Plugin manager ended, program exiting" : "Plugin manager ended");
        }

        public void SaveSettings() => Settings.ToJsonFile(SettingsPath);

        #region Properties
        public void AddProperty(string name, Func<object> valueProvider, bool hidden = false, SupportStatus supportStatus = SupportStatus.Supported)
        {
            GeneratedProperties[name] = new GeneratedProperty { Name = name, ValueProvider = valueProvider, IsHidden = hidden, SupportStatus = supportStatus };
        }

        /// <summary>
        /// Null for an unknown property or when reading it fails.
        /// </summary>
        public object GetPropertyValue(string name)
        {
            if (name == null || !GeneratedProperties.TryGetValue(name, out var property))
                return null;
            try { return property.ValueProvider(); }
            catch { return null; }
        }
        #endregion

        #region Actions and events
        public void AddAction<TPlugin>(string name, Action<PluginManager, string> action)
        {
            var fullName = typeof(TPlugin).Name + "." + name;
            GeneratedActions[fullName] = new GeneratedAction { Name = fullName, Action = action };
        }

        public void TriggerAction(string name)
        {
            if (name == null || !GeneratedActions.TryGetValue(name, out var action))
            {
                Current.Warn("Unknown action " + name);
                return;
            }

            try { action.Action(this, name); }
            catch (Exception e) { Current.Error("Error in action " + name, e); }
        }

        public void AddEvent<TPlugin>(string name)
        {
            var fullName = typeof(TPlugin).Name + "." + name;
            GeneratedEvents[fullName] = new GeneratedEvent { Name = fullName };
        }

        /// <summary>
        /// Runs the actions mapped to the event for the current game.
        /// </summary>
        public void TriggerEvent<TPlugin>(string name)
        {
            TriggerMapped(Settings.EventActionMapping.ToArray(), typeof(TPlugin).Name + "." + name);
        }
        #endregion

        #region Inputs
        /// <summary>
        /// Runs the actions mapped to the input for this kind of press.
        /// </summary>
        public void TriggerInput(string input, Type source, PressType pressType)
        {
            TriggerMapped(Settings.InputActionMapping.ToArray().Where(i => i.PressType == pressType), RegisterInput(input, source));
        }

        public void TriggerInputPress(string input, Type source)
        {
            pressedInputs[RegisterInput(input, source)] = DateTime.Now;
        }

        /// <summary>
        /// A release after a press triggers the input as a Short or Long press; a release with no
        /// press before it does nothing.
        /// </summary>
        public void TriggerInputRelease(string input, Type source)
        {
            if (pressedInputs.TryRemove(RegisterInput(input, source), out var pressed))
                TriggerInput(input, source, DateTime.Now - pressed >= LongPress ? PressType.Long : PressType.Short);
        }

        string RegisterInput(string input, Type source)
        {
            var fullName = source.Name + "." + input;
            GeneratedInputs[fullName] = source;
            return fullName;
        }
        #endregion

        void TriggerMapped(IEnumerable<Mapping> mappings, string trigger)
        {
            var game = GameManager.GameName();
            foreach (var mapping in mappings.Where(i => string.Equals(i.Trigger, trigger, StringComparison.OrdinalIgnoreCase) && (i.GameRestriction == null || i.GameRestriction.Allows(game))))
                TriggerAction(mapping.Target);
        }

        void OnDataUpdated(GameData data, IGameManager manager)
        {
            lock (updateClock)
                updateClock.Restart();
            foreach (var plugin in plugins.OfType<IDataPlugin>())
            {
                var started = updateClock.Elapsed.TotalMilliseconds;
                try { plugin.DataUpdate(this, ref data); }
                catch (Exception e) { Current.Error("Error in " + PluginFinder.GetName(plugin) + " data update", e); }
                PerfProfiler.Add(plugin.GetType().Name + ".DataUpdate", updateClock.Elapsed.TotalMilliseconds - started);
            }

            try { SDataUpdated?.Invoke(ref data, this); }
            catch (Exception e) { Current.Error("Error in a data update handler", e); }
            lock (updateClock)
            {
                updateClock.Reset();
                watchDogRaised = false;
            }
        }

        void OnGameStateChanged(bool running, IGameManager manager) => GameStateChanged?.Invoke(running, this);

        void CheckWatchDog(object state)
        {
            lock (updateClock)
            {
                if (watchDogRaised || updateClock.Elapsed < WatchDogDelay)
                    return;
                watchDogRaised = true;
            }

            Current.Warn("[WatchDog] A data update has been running for more than " + WatchDogDelay.TotalSeconds + " s");
            WatchDogStarted?.Invoke(this, EventArgs.Empty);
        }
    }
}
