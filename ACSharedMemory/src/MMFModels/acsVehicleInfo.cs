/*
 * Maps one opponent entry of 176 bytes under 4-byte packing. The two names stay raw 64-byte arrays
 * for the caller to decode, which puts worldPosition at byte 132 and the ints and floats after it
 * from byte 144.
 */
using System.Runtime.InteropServices;

namespace ACSharedMemory.MMFModels
{
    /// <summary>
    /// One car of the opponents page; names are UTF-8, padded with NULs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct acsVehicleInfo
    {
        public int isConnected;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] driverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] carModel;
        public Coordinates worldPosition;
        public int carLeaderboardPosition;
        public int carRealTimeLeaderboardPosition;
        public int bestLapMS;
        public int lastLapTimeMS;
        public int lapCount;
        public float spLineLength;
        public int isCarInPit;
        public int isCarInPitline;
    }
}
