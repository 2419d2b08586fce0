using GameReaderCommon;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

namespace ACSharedMemory
{
    /// <summary>
    /// Sets up the game side of the broadcasting link in the game's broadcasting.json (UTF-16, as
    /// the game writes it): the game listens on the reader's UDP port and accepts the connection
    /// password ACCManager connects with. Other settings of the file are kept.
    /// </summary>
    public class ACCInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        const string ConnectionPassword = "asd";
        readonly string configfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa Competizione", "Config", "broadcasting.json");

        public GameInstallStatus GetInstallStatus()
        {
            if (!File.Exists(configfile))
                return GameInstallStatus.NotInstalled;
            var settings = JObject.Parse(File.ReadAllText(configfile));
            return (int?)settings["updListenerPort"] == UDPPort && (string)settings["connectionPassword"] == ConnectionPassword
                ? GameInstallStatus.Installed : GameInstallStatus.NotInstalled;
        }

        public bool ConfigureGame()
        {
            var settings = File.Exists(configfile) ? JObject.Parse(File.ReadAllText(configfile)) : new JObject();
            settings["updListenerPort"] = UDPPort;
            settings["connectionPassword"] = ConnectionPassword;
            settings["commandPassword"] = settings["commandPassword"] ?? "";
            Directory.CreateDirectory(Path.GetDirectoryName(configfile));
            File.WriteAllText(configfile, settings.ToString(), Encoding.Unicode);
            return true;
        }
    }
}
