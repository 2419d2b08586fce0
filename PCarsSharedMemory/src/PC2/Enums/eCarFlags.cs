/*
 * Bits of a car-flags word: ABS is 16, TC 64, both 80.
 */
using System;

namespace PCarsSharedMemory.PC2.Enums
{
    [Flags]
    public enum eCarFlags : uint
    {
        CAR_ABS = 1 << 4,
        CAR_TC = 1 << 6,
    }
}
