/*
 * Lays out the timings packet byte for byte: header, participant count, remaining event time,
 * local participant index, then a fixed array of 32 participant entries.
 */
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 timings of all participants (type 3).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTimingsData
    {
        public PacketBase sBase;
        public sbyte sNumParticipants;
        public float sEventTimeRemaining;
        public ushort sLocalParticipantIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sParticipantInfo[] sParticipants;
    }
}
