/*
 * Gives F1 2012 the root-level motion node, with values for enabled, a local target_ip, the
 * current UDPPort and mode "2". Unlike the Dirt managers, frequency is the integer 1 rather than a
 * string, so the anonymous type differs in that member.
 */
using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class CodemasterF12012InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12012InstallManager()
        {
            this.GameName = "FormulaOne2012";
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
            mode = "2"
        };
    }
}
