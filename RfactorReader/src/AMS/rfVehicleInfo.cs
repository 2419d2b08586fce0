using System.Runtime.InteropServices;

namespace RfactorReader.AMS
{
    /// <summary>
    /// One car of the plugin's block: control is above 0 for AI and remote cars; sector times are
    /// cumulative from the lap start.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfVehicleInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] driverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] vehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] vehicleClass;
        public int totalLaps, sector;
        public sbyte control;
        public byte isPlayer, place, inPits;
        public float bestSector1, bestSector2, bestLapTime, lastSector1, lastSector2, lastLapTime, curSector1, curSector2;
        public float lapStartET, lapDist;
        public rfVec3 pos, localVel;
    }
}
