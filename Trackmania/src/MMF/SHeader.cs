/*
 * Leading block of the snapshot: a 32-character magic tag followed by version and size values.
 */
using System;
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{
    public unsafe struct SHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] Magic; // char[32]
        public uint Version;
        public uint Size;
    }

}
