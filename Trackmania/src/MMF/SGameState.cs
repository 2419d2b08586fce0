/*
 * Game-level block of the snapshot: a state enum followed by fixed 64-, 64- and 256-element
 * character buffers for variant, map id and map name, which the manager trims into strings.
 */
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{
    public unsafe struct SGameState
    {
        public EGameState State;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] GameplayVariant; // char[64]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] MapId; // char[64] 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public char[] MapName; // char[256]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] __future__; // char[128]
    }
}
