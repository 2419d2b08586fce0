using GameReaderCommon;
using InSimDotNet.Out;
using System.Collections.Generic;
using System.Net;

namespace LFSReader
{
    // An OutGauge client that also forwards every received packet to a dynamic list of addresses.
    public class OutGaugeEx : OutGauge
    {
        private UDPFordarder forwarder = new UDPFordarder();
        // Addresses to forward packets to.
        public List<IPEndPoint> ForwardTargets
        {
            get
            {
                return forwarder.ForwardTargets;
            }
            set
            {
                forwarder.ForwardTargets = value;
            }
        }

        /// <summary>
        /// The base call runs first, so local listeners see each packet before the same bytes are
        /// relayed to the targets.
        /// </summary>
        protected override void HandlePacket(byte[] buffer)
        {
            base.HandlePacket(buffer);
            forwarder.Forward(buffer);
        }


    }
}
