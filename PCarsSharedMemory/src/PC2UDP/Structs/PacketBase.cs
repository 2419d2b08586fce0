using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// Start of every UDP v2 packet: a running packet number and the packet type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketBase
    {
        public uint mPacketNumber;
        public byte mPacketType;
    }
}
