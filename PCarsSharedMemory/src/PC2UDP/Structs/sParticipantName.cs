/*
 * Holds a participant name as its 64 raw packet bytes, and GetName converts them to text through
 * PC2Helper.
 */
using System.Runtime.InteropServices;
using PCarsSharedMemory.PC2.Models;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// A NUL-padded UTF-8 name of 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sParticipantName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sValue;

        public string GetName() => PC2Helper.getNameFromBytes(sValue);
    }
}
