using System.Runtime.InteropServices;

namespace ACSharedMemory.MMFModels
{
    /// <summary>
    /// The game's graphics page (session and lap state), in the game's order up to the last value
    /// the reader uses; the private fields only keep the offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics
    {
        int packetId;
        public AC_STATUS Status;
        public AC_SESSION_TYPE Session;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] string currentTime, lastTime, bestTime, split;
        public int CompletedLaps;
        public int Position;
        public int iCurrentTime;
        public int iLastTime;
        public int iBestTime;
        public float SessionTimeLeft;
        float distanceTraveled;
        public int IsInPit;
        public int CurrentSectorIndex;
        public int LastSectorTime;
        public int NumberOfLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] string tyreCompound;
        float replayTimeMultiplier, normalizedCarPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] CarCoordinates;
        float penaltyTime;
        public AC_FLAGS Flags;
        int idealLineOn;
        public int isInPitLane;
    }
}
