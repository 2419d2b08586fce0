// Stand-in for the InSimDotNet library (not served): OutGauge client, decodes the game's OutGauge
// datagrams (92 bytes, 96 with the optional ID).
using System;

namespace InSimDotNet.Out
{
    public class OutGauge : OutReceiver
    {
        public event EventHandler<OutGaugeEventArgs> PacketReceived;

        protected override void HandlePacket(byte[] buffer)
        {
            if (buffer.Length >= 92)
                PacketReceived?.Invoke(this, new OutGaugeEventArgs(buffer));
        }
    }
}
