/*
 * Reports and sets up the game-side plugin. Besides the package install handled by the base class,
 * it needs a SIMHUB section with ACTIVE=1 in the game's python.ini under Documents.
 */
using GameReaderCommon;
using System;
using System.IO;

namespace ACSharedMemory
{
    public class ACInstallManager : GamePakInstallManager
    {
        /// <summary>
        /// One parser is shared by all instances, and the constructor sets its assignment spacer to
        /// empty so saved lines read key=value.
        /// </summary>
        static ACToolsUtilities.Serialisation.IniFileReader parser = new ACToolsUtilities.Serialisation.IniFileReader();
        string configfile;
        public ACInstallManager() : base(@"_Addons\GamePlugins\AssettoCorsa\install.pak")
        {
            parser.Parser.Configuration.AssigmentSpacer = "";
            configfile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa", "cfg", "python.ini");
        }

        public override GameInstallStatus GetInstallStatus()
        {
            var status = base.GetInstallStatus();
            // A base Installed result is turned into NotInstalled unless python.ini exists and
            // ACTIVE, after trimming, equals exactly 1.
            if (status == GameInstallStatus.Installed)
            {
                if (!File.Exists(configfile))
                {
                    return GameInstallStatus.NotInstalled;
                }
                var data = parser.SafeReadFile(configfile);
                if (data.Sections.ContainsSection("SIMHUB") && data.Sections["SIMHUB"].ContainsKey("ACTIVE"))
                {
                    if (data.Sections["SIMHUB"]["ACTIVE"]?.Trim() == "1")
                    {
                        return GameInstallStatus.Installed;
                    }
                }
                return GameInstallStatus.NotInstalled;
            }
            return status;
        }

        public override bool ConfigureGame()
        {
            // The ini is touched only after the base configuration step succeeds.
            if (!base.ConfigureGame())
            {
                return false;
            }
            var data = new IniParser.Model.IniData();
            data.Configuration.AssigmentSpacer = "";
            // Existing settings are loaded and only ACTIVE is set, so the other sections of
            // python.ini survive the rewrite.
            if (File.Exists(configfile))
            {
                data = parser.SafeReadFile(configfile);
            }
            if (!data.Sections.ContainsSection("SIMHUB"))
            {
                data.Sections.AddSection("SIMHUB");
            }
            data.Sections["SIMHUB"]["ACTIVE"] = "1";


            // Creates the cfg folder when it does not exist yet, so SaveFile has somewhere to
            // write.
            Directory.CreateDirectory(Path.GetDirectoryName(configfile));
            parser.SaveFile(configfile, data);
            return true;
        }

    }
}
