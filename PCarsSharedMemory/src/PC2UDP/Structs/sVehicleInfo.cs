using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// The car of the participant sIndex.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sVehicleInfo
    {
        public ushort sIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sName;
    }
}
