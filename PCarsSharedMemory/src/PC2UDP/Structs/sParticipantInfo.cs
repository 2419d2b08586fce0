using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// One participant of the timings packet. sRacePosition has bit 0x80 set while the
    /// participant is active; Sector counts from 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sWorldPosition;
        public float sCurrentLapDistance;
        public byte sRacePosition;
        public byte sCurrentLap;
        public float sCurrentTime;
        public byte sHighestFlag;
        public byte Sector;
        public EPitMode PitMode;
    }
}
