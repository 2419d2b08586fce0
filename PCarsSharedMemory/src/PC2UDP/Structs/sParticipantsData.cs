using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 participant names (type 2): up to 16 names, sIndex giving each one's participant
    /// index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantsData
    {
        public PacketBase sBase;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public sParticipantName[] sName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public ushort[] sIndex;
    }
}
