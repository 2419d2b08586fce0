using System.Runtime.InteropServices;

namespace RfactorReader.AMS
{
    /// <summary>
    /// The block the rFactor 1 engine plugin (Automobilista, rFactor 1, GTR2) writes: session,
    /// player car, wheels (AMSWheel order) and all cars.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AMSShared
    {
        public int gamePhase, session, maxLaps, inRealtime;
        public float currentET, endET, lapDist, ambientTemp, trackTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] trackName;
        public float speed, engineRPM, engineMaxRPM, engineOilTemp, engineWaterTemp, fuel, unfilteredThrottle, unfilteredBrake, unfilteredClutch;
        public int gear, drsState, drsActive;
        public rfVec3 pos, oriX, oriY, oriZ;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public int[] sectorFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public rfWheel[] wheel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public rfVehicleInfo[] vehicle;
    }
}
