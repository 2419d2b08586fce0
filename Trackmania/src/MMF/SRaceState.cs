/*
 * Race progress block: state, current time, respawn and checkpoint counts, and a fixed 125-slot
 * checkpoint time array whose maximum the manager takes as the finish time.
 */
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{
    public unsafe struct SRaceState
    {
        public ERaceState State;
        public uint Time;
        public uint NbRespawns;
        public uint NbCheckpoints;
        [MarshalAs(UnmanagedType.ByValArray,SizeConst =125)]
        public uint[] CheckpointTimes; // uint[125]
        public uint NbCheckpointsPerLap;
        public uint NbLaps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public char[] __future__; // char[24]
    }

}
