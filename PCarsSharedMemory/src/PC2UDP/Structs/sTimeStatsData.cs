using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 lap and sector times of all participants (type 7).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTimeStatsData
    {
        public PacketBase sBase;
        public sParticipantsStats sStats;
    }
}
