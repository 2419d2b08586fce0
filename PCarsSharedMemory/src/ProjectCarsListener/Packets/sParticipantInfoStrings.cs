using System.Runtime.InteropServices;

namespace ProjectCarsListener.Packets
{
    /// <summary>
    /// Project CARS UDP participant names packet (type 1): names and best laps (s) of up to 16
    /// participants.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sParticipantInfoStrings
    {
        public byte sPacketType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sParticipantName[] sName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] sFastestLapTime;
    }
}
