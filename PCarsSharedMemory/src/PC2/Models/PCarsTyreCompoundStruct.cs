using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2.Models
{
    /// <summary>
    /// The tyre compound of one wheel; the reader reads none of it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PCarsTyreCompoundStruct
    {
    }
}
