using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class CodemasterF12016InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12016InstallManager()
        {
            this.GameName = "F1 2016";
        }

        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        /// <summary>
        /// Yields udp0, udp1, udp3 and udp4 in that order, all under the motion path, where most
        /// managers list one node.
        /// </summary>
        public override IEnumerable<string> UdpNodesName()
        {
            yield return "udp0";
            yield return "udp1";
            yield return "udp3";
            yield return "udp4";
        }

        /// <summary>
        /// Has the same three values as F1 2015: enabled, a local target_ip and target_port from
        /// UDPPort, with no frequency or mode.
        /// </summary>
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString()
        };
    }
}
