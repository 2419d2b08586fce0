/*
 * Maps the graphics page byte for byte. The interop marshaller copies fields in declaration order
 * with 4-byte packing, and each string is a fixed run of UTF-16 characters. Every field, public or
 * private, sets the offset of the ones after it. Adding, removing, reordering or resizing any
 * field therefore shifts all later values.
 */
using System.Runtime.InteropServices;

namespace ACSharedMemory.ACC.MMFModels
{
    /// <summary>
    /// The game's graphics page (session, laps, cars on track, car settings), in the game's order
    /// up to the last value the reader uses; the private fields only keep the offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics
    {
        public int PacketId;
        public AC_STATUS Status;
        public AC_SESSION_TYPE Session;
        /// <summary>
        /// Each 15-character string takes 30 bytes, so these four run from byte 12 to byte 132,
        /// where CompletedLaps starts.
        /// </summary>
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
        /// <summary>
        /// These 66 bytes run from offset 176 to 242, and packing adds two bytes so that
        /// replayTimeMultiplier sits at 244.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] string tyreCompound;
        float replayTimeMultiplier, normalizedCarPosition;
        int activeCars;
        /// <summary>
        /// The marshaller always copies all 60 entries of both arrays: 60 Coordinates take 720
        /// bytes and 60 ints take 240.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public Coordinates[] CarCoordinates;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public int[] CarIDs;
        public int PlayerCarID;
        float penaltyTime;
        public AC_FLAGS Flag;
        int penalty, idealLineOn;
        public int IsInPitLane;
        float surfaceGrip;
        int mandatoryPitDone;
        float windSpeed, windDirection;
        int isSetupMenuVisible, mainDisplayIndex, secondaryDisplayIndex;
        public int TC;
        int tcCut;
        public int EngineMap;
        public int ABS;
        float fuelXLap;
        int rainLights, flashingLights, lightsStage;
        float exhaustTemperature;
        int wiperLV, driverStintTotalTimeLeft, driverStintTimeLeft, rainTyres, sessionIndex;
        float usedFuel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] string deltaLapTime;
        public int iDeltaLapTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] string estimatedLapTime;
        int iEstimatedLapTime, isDeltaPositive, iSplit, isValidLap;
        float fuelEstimatedLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] string trackStatus;
        int missingMandatoryPits;
        float clock;
        public int directionLightsLeft;
        public int directionLightsRight;
    }
}
