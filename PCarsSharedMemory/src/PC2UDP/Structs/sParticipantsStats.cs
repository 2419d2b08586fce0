/*
 * Stats of 32 participants back to back: 32 × 20 = 640 bytes with Pack = 1.
 */
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantsStats
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sParticipantStatsInfo[] sParticipants;
    }
}
