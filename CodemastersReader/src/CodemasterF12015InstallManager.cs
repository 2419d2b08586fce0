/*
 * Points F1 2015 at a udp node under the motion path. Its values object is the smallest here, with
 * only enabled, a local target_ip and target_port, the last taken from UDPPort as a string on each
 * call, and no frequency or mode.
 */
using GameReaderCommon;
using System.Collections.Generic;

namespace CodemastersReader
{
    public class CodemasterF12015InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12015InstallManager()
        {
            this.GameName = "F1 2015";
        }

        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "udp";
        }

        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString()
        };
    }
}
