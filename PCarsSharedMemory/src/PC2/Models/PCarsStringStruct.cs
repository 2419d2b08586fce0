using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2.Models
{
    /// <summary>
    /// A 64-byte text of the shared memory, one per participant (car and class names).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PCarsStringStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string value;
    }
}
