using System;
using ProjectCarsListener.Packets;

namespace ProjectCarsListener
{
    /// <summary>
    /// Receives the Project CARS UDP packets on a port, from Start to Stop, and raises one event
    /// per packet by its type (low two bits of the first byte).
    /// </summary>
    public class ProjectCarsListener : PCarsSharedMemory.UdpReceiver
    {
        public event Action<sTelemetryData> Telemetry;
        public event Action<sParticipantInfoStrings> ParticipantInfoStrings;
        public event Action<sParticipantInfoStringsAdditional> ParticipantInfoStringsAdditional;

        public ProjectCarsListener(int port) : base(port)
        {
        }

        protected override void Received(byte[] data)
        {
            switch (data.Length > 0 ? data[0] & 3 : -1)
            {
                case 0:
                    Telemetry?.Invoke(Read<sTelemetryData>(data));
                    break;
                case 1:
                    ParticipantInfoStrings?.Invoke(Read<sParticipantInfoStrings>(data));
                    break;
                case 2:
                    ParticipantInfoStringsAdditional?.Invoke(Read<sParticipantInfoStringsAdditional>(data));
                    break;
            }
        }
    }
}
