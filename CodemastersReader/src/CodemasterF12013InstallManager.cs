/*
 * Supplies F1 2013 with a single motion node directly under the hardware_settings_config root. Its
 * values hold a local target, the UDPPort read at each call, an integer frequency of 1 and mode
 * "3".
 */
using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class CodemasterF12013InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12013InstallManager()
        {
            this.GameName = "FormulaOne2013";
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
