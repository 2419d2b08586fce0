using System.Runtime.InteropServices;

namespace ACSharedMemory.MMFModels
{
    /// <summary>
    /// The opponents page the game's python app writes (installed by ACInstallManager): the
    /// number of cars, then one entry per car.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct acsVehicles
    {
        public int numVehicles;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public acsVehicleInfo[] vehicle;
    }
}
