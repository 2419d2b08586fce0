using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 car names of up to 16 participants (type 8).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantVehicleNamesData
    {
        public PacketBase sBase;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sVehicleInfo[] sVehicles;
    }
}
