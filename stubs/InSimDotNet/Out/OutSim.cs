// Stand-in for the InSimDotNet library (not served): OutSim client, decodes the game's OutSim
// datagrams (64 bytes, 68 with the optional ID).
using System;

namespace InSimDotNet.Out
{
    public class OutSim : OutReceiver
    {
        public event EventHandler<OutSimEventArgs> PacketReceived;

        protected override void HandlePacket(byte[] buffer)
        {
            if (buffer.Length >= 64)
                PacketReceived?.Invoke(this, new OutSimEventArgs(buffer));
        }
    }
}
