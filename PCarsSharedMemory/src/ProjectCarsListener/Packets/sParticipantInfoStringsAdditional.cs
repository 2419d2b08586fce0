using System.Runtime.InteropServices;

namespace ProjectCarsListener.Packets
{
    /// <summary>
    /// Project CARS UDP packet of the further participant names (type 2).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sParticipantInfoStringsAdditional
    {
        public byte sPacketType;
    }
}
