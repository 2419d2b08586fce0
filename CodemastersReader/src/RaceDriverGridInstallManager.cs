/*
 * Configures the first GRID with the root-level motion node and mode "1". It also overrides the
 * settings-file location, so GameName "GRID" feeds that path as well as identifying the title.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.IO;

namespace CodemastersReader
{
    public class RaceDriverGridInstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public RaceDriverGridInstallManager()
        {
            this.GameName = "GRID";
        }

        /// <summary>
        /// Yields a single candidate under Personal\Codemasters\GRID rather than the My Games
        /// folder used by the Dirt Rally 2.0 and F1 2020 overrides. The embedded backslash places
        /// the file in a hardwaresettings subfolder.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Codemasters", GameName, "hardwaresettings\\hardware_settings_config.xml");
        }
        public override string UdpNodesPath() => "/hardware_settings_config";

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = 1,
            mode = "1"
        };
    }
}
