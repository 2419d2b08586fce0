/*
 * Bit flags combined with OR; for example, Racing | Speed gives 17.
 */
using System;

namespace GameReaderCommon
{
    [Flags]
    public enum GameFeatures
    {
        None = 0,
        Racing = 1,
        Flight = 2,
        Guns = 4,
        Sound = 8,
        Speed = 16,
        RPM = 32
    }
}
