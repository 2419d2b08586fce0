using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;

namespace SimHub.Plugins
{
    /// <summary>
    /// One reader of a game, as the games list gives it: the reader type (assembly-qualified name,
    /// resolved when first read, null when its assembly is not there), an optional sub-code and
    /// name, the default UDP port (0: not a UDP reader) and UDP forward targets, and a help path
    /// (the game's when not given). The current port and forwards are the user's, default otherwise.
    /// </summary>
    public class SupportedGameReader : INotifyPropertyChanged
    {
        Type type;
        string helpPath;

        [JsonProperty("Type")]
        public string TypeName { get; set; }

        public string Name { get; set; }

        public string SubCode { get; set; }

        public int DefaultUdpPort { get; set; }

        /// <summary>
        /// Forward targets, separated by ';' or ',': a port (this machine) or "address:port".
        /// </summary>
        public string DefaultUdpForwardPort { get; set; }

        public string HelpPath { get => helpPath ?? Game?.HelpPath; set => helpPath = value; }

        /// <summary>
        /// An install manager type (assembly-qualified) for a reader several games share; it takes
        /// the place of the reader's attribute.
        /// </summary>
        public string InstallManager { get; set; }

        [JsonIgnore]
        public Type Type
        {
            get
            {
                try { return type ?? (type = Type.GetType(TypeName, false)); }
                catch { return null; }
            }
        }

        [JsonIgnore]
        public string DisplayName => Name ?? SubCode ?? Type?.Name;

        [JsonIgnore]
        internal SupportedGameManager Game { get; set; }

        internal string Key => SubCode ?? TypeName;

        [JsonIgnore]
        public int CurrentUdpPort
        {
            get => Game.GameSettings.UdpPorts.TryGetValue(Key, out var port) ? port : DefaultUdpPort;
            set
            {
                Game.GameSettings.UdpPorts[Key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentUdpPort)));
            }
        }

        [JsonIgnore]
        public string CurrentUdpForwardPort
        {
            get => Game.GameSettings.UdpForwards.TryGetValue(Key, out var forward) ? forward : DefaultUdpForwardPort;
            set
            {
                Game.GameSettings.UdpForwards[Key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentUdpForwardPort)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The current forward targets; a part that is not a port or "address:port" is skipped.
        /// </summary>
        public List<IPEndPoint> GetUdpForwards()
        {
            var targets = new List<IPEndPoint>();
            foreach (var part in (CurrentUdpForwardPort ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()))
            {
                var colon = part.LastIndexOf(':');
                if (colon < 0 && int.TryParse(part, out var port) && port > 0 && port <= 65535)
                    targets.Add(new IPEndPoint(IPAddress.Loopback, port));
                else if (colon > 0 && IPAddress.TryParse(part.Substring(0, colon), out var address) && int.TryParse(part.Substring(colon + 1), out port) && port > 0 && port <= 65535)
                    targets.Add(new IPEndPoint(address, port));
            }

            return targets;
        }

        public string GetUdpForwardString(List<IPEndPoint> targets) => string.Join(", ", targets ?? new List<IPEndPoint>());

        /// <summary>
        /// The install manager the games list or the reader names with a [GameInstallManager] or
        /// [GamePakInstallManager] attribute, given the current UDP port and Steam install path;
        /// null when it names none.
        /// </summary>
        public IGameInstallManager GetInstallManager()
        {
            IGameInstallManagerAttribute attribute = InstallManager != null ? new GameInstallManagerAttribute(System.Type.GetType(InstallManager, true)) : Type?.GetCustomAttributes(true).OfType<IGameInstallManagerAttribute>().FirstOrDefault();
            var installManager = attribute?.CreateInstance();
            installManager?.SetUDPPort(CurrentUdpPort);
            installManager?.SetSteamInstallPath(Game.DetectedInstallPath);
            return installManager;
        }
    }
}
