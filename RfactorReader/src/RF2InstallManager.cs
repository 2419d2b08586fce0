using GameReaderCommon;
using System.IO;
using WoteverCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RfactorReader
{
    /// <summary>
    /// Adds a step to the base install: after it succeeds, the rFactor 2 shared memory plugin entry
    /// is enabled in the player's custom plugin variables JSON.
    /// </summary>
    public class RF2InstallManager : GamePakInstallManager
    {
        public RF2InstallManager(string pakPath) : base(pakPath)
        {

        }

        public override bool ConfigureGame()
        {
            // The JSON is only touched after base configuration succeeds; if that fails, nothing
            // is written and false is returned.
            if (base.ConfigureGame())
            {
                // And now to fix the file
                if (File.Exists(getPLayerJsonPath()))
                {
                    dynamic plugins = JObject.Parse(File.ReadAllText(getPLayerJsonPath()));
                    // A missing plugin entry is created with the enabled flag at 1 and its other
                    // three settings at 0; an existing entry only gets its enabled flag set,
                    // keeping its other values.
                    if (plugins["rFactor2SharedMemoryMapPlugin64.dll"] == null)
                    {
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"] = new JObject();
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"][" Enabled"] = 1;
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"]["DebugISIInternals"] = 0;
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"]["DebugOutputLevel"] = 0;
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"]["EnableStockCarRulesPlugin"] = 0;
                    }
                    else
                    {
                        plugins["rFactor2SharedMemoryMapPlugin64.dll"][" Enabled"] = 1;
                    }
                    // All other top-level entries parsed from the file are written back too.
                    File.WriteAllText(getPLayerJsonPath(), JsonConvert.SerializeObject(plugins, Formatting.Indented));
                }
                // A missing JSON file still counts as success.
                return true;
            }
            return false;
        }
        public string getPLayerJsonPath()
        {
            return Path.Combine(SteamInstallPath, @"UserData\player\CustomPluginVariables.JSON");
        }

        public override GameInstallStatus GetInstallStatus()
        {
            // Only an Installed base status is refined here; any other base status passes through
            // unchanged.
            GameInstallStatus parentStatus = base.GetInstallStatus();
            if (parentStatus == GameInstallStatus.Installed)
            {
                if (File.Exists(getPLayerJsonPath()))
                {
                    dynamic plugins = JObject.Parse(File.ReadAllText(getPLayerJsonPath()));
                    dynamic pluginObj = plugins["rFactor2SharedMemoryMapPlugin64.dll"];
                    // A missing file, a missing entry or an enabled flag other than 1 all yield
                    // NotInstalled.
                    if (pluginObj != null && pluginObj[" Enabled"] == 1)
                    {
                        return GameInstallStatus.Installed;
                    }
                    return GameInstallStatus.NotInstalled;
                }
                return GameInstallStatus.NotInstalled;
            }
            return parentStatus;            
        }
    }
}
