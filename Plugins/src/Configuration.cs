using GameReaderCommon;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WoteverCommon;
using static SimHub.Logging;

namespace SimHub.Plugins
{
    /// <summary>
    /// The game catalogue and the hooks the window gives the plugins. The games come from the
    /// games list shipped in this assembly (Games.json), then from the IGameManagerDiscovery
    /// classes found in the program's assemblies; a game none of whose readers is in this build
    /// is left out. The user's game settings are saved in the games' order and restore it.
    /// </summary>
    public static class Configuration
    {
        const string SettingsPath = "PluginsData\\GamesSettings.json";

        static readonly Lazy<ObservableCollection<SupportedGameManager>> games = new Lazy<ObservableCollection<SupportedGameManager>>(LoadGames);

        public static ObservableCollection<SupportedGameManager> Games => games.Value;

        public static Func<int> GetSoundVolume { get; set; }

        public static Action<int> SetSoundVolume { get; set; }

        /// <summary>
        /// Set by the window: shows a child window over its content.
        /// </summary>
        public static Action<ChildWindow> ShowChildWindow { get => ChildWindows.Show; set => ChildWindows.Show = value; }

        // A field of a WPF type is kept out of this class, so that it loads where WPF is absent (Mono).
        static class ChildWindows
        {
            internal static Action<ChildWindow> Show;
        }

        /// <summary>
        /// Shows a child window over the window's content; closing is called when it closes.
        /// </summary>
        public static void ShowChildWindowDialog(ChildWindow window, Action<CancelEventArgs> closing)
        {
            window.Closing += (s, e) => closing(e);
            ShowChildWindow(window);
        }

        public static void SaveSettings()
        {
            foreach (var game in Games)
                game.GameSettings.Code = game.Code;
            Games.Select(i => i.GameSettings).ToList().ToJsonFile(SettingsPath);
        }

        /// <summary>
        /// Sets DetectedInstallPath of each game with a Steam id installed in one of Steam's
        /// libraries.
        /// </summary>
        public static void RefreshSteamPaths() => RefreshSteamPaths(Games);

        static void RefreshSteamPaths(IEnumerable<SupportedGameManager> steamGames)
        {
            try
            {
                var steam = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string;
                if (steam == null)
                    return;
                var libraries = new List<string> { steam };
                var folders = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
                if (File.Exists(folders))
                    libraries.AddRange(Regex.Matches(File.ReadAllText(folders), "\"path\"\\s+\"([^\"]+)\"").Cast<Match>().Select(i => i.Groups[1].Value.Replace("\\\\", "\\")));

                foreach (var game in steamGames.Where(i => i.SteamId != null))
                {
                    foreach (var library in libraries)
                    {
                        var manifest = Path.Combine(library, "steamapps", "appmanifest_" + game.SteamId + ".acf");
                        var folder = File.Exists(manifest) ? Regex.Match(File.ReadAllText(manifest), "\"installdir\"\\s+\"([^\"]+)\"").Groups[1].Value : "";
                        if (folder != "" && Directory.Exists(Path.Combine(library, "steamapps", "common", folder)))
                        {
                            game.DetectedInstallPath = Path.Combine(library, "steamapps", "common", folder);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Current.Warn("Can't read the Steam libraries: " + e.Message);
            }
        }

        static ObservableCollection<SupportedGameManager> LoadGames()
        {
            List<SupportedGameManager> list;
            using (var reader = new StreamReader(typeof(Configuration).Assembly.GetManifestResourceStream("SimHub.Plugins.Games.json")))
                list = JsonConvert.DeserializeObject<List<SupportedGameManager>>(reader.ReadToEnd());

            foreach (var type in PluginFinder.FindTypes(typeof(IGameManagerDiscovery)))
            {
                try
                {
                    var discovery = (IGameManagerDiscovery)Activator.CreateInstance(type);
                    if (!list.Any(i => i.Code == discovery.Code))
                        list.Add(new SupportedGameManager
                        {
                            Code = discovery.Code, Name = discovery.Name, SteamId = discovery.SteamId, HelpPath = discovery.HelpPath,
                            Readers = { new SupportedGameReader { TypeName = discovery.ReaderType.AssemblyQualifiedName } }
                        });
                }
                catch (Exception e)
                {
                    Current.Error("Can't read game discovery " + type.FullName, e);
                }
            }

            var saved = SettingsPath.FromJsonFile<List<GameSettings>>() ?? new List<GameSettings>();
            foreach (var game in list)
            {
                foreach (var missing in game.Readers.Where(i => i.Type == null))
                    Current.Info("Reader " + missing.TypeName + " of " + game.Name + " is not in this build");
                game.Readers.RemoveAll(i => i.Type == null);
                game.Readers.ForEach(i => i.Game = game);
                game.GameSettings = saved.FirstOrDefault(i => i.Code == game.Code) ?? new GameSettings { Code = game.Code };
            }

            var result = list.Where(i => i.Readers.Count > 0).OrderBy(i => saved.FindIndex(s => s.Code == i.Code) is int index && index >= 0 ? index : int.MaxValue).ToList();
            RefreshSteamPaths(result);
            return new ObservableCollection<SupportedGameManager>(result);
        }
    }
}
