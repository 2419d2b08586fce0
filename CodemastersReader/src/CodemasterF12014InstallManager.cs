/*
 * Matches the F1 2013 manager in path, node name and values, including integer frequency 1 and
 * mode "3"; only GameName "FormulaOne2014" differs, and that name is what the base sees for this
 * title.
 */
using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class CodemasterF12014InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12014InstallManager()
        {
            this.GameName = "FormulaOne2014";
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
            mode = "3"
        };
    }
}
