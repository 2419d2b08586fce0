/*
 * Configures GRID 2 with one motion node under the root, a local target, the UDPPort read at each
 * call, integer frequency 1 and mode "1", the same values as the RaceDriverGrid manager.
 */
using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class Grid2InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public Grid2InstallManager()
        {
            this.GameName = "GRID 2";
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
