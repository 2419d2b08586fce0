using System.Runtime.InteropServices;

namespace ACSharedMemory.ACC.MMFModels
{
    /// <summary>
    /// The game's static page (car, track, limits), in the game's order up to the last value the
    /// reader uses; the private fields only keep the offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct StaticInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] string smVersion, acVersion;
        int numberOfSessions, numCars;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string CarModel, Track;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] string playerName, playerSurname, playerNick;
        int sectorCount;
        float maxTorque, maxPower;
        public int MaxRpm;
        public float MaxFuel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] float[] suspensionMaxTravel, tyreRadius;
        float maxTurboBoost, deprecated1, deprecated2;
        int penaltiesEnabled;
        float aidFuelRate, aidTireRate, aidMechanicalDamage;
        int aidAllowTyreBlankets;
        float aidStability;
        int aidAutoClutch, aidAutoBlip, hasDRS, hasERS, hasKERS;
        public float KersMaxJ;
        int engineBrakeSettingsCount, ersPowerControllerCount;
        float trackSplineLength;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TrackConfiguration;
        public float ErsMaxJ;
    }
}
