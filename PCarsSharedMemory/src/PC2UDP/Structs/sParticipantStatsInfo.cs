/*
 * Five lap and sector times of one participant, packed without gaps as 20 bytes.
 */
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantStatsInfo
    {
        public float sFastestLapTime, sLastLapTime, sFastestSector1Time, sFastestSector2Time, sFastestSector3Time;
    }
}
