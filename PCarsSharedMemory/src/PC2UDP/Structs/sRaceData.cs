using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 race definition (type 1). sLapsTimeInEvent holds the laps, or has bit 0x8000 set
    /// for a timed event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sRaceData
    {
        public PacketBase sBase;
        public float sPersonalFastestLapTime;
        public float sTrackLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTrackLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sTrackVariation;
        public ushort sLapsTimeInEvent;
    }
}
