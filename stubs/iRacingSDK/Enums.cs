// Stands in for the iRacingSDK library's enums: the bits of the game's SessionFlags and
// EngineWarnings telemetry values that the reader tests.
using System;

namespace iRacingSDK
{
    [Flags]
    public enum SessionFlags
    {
        Checkered = 0x1,
        White = 0x2,
        Green = 0x4,
        Yellow = 0x8,
        Blue = 0x20,
        YellowWaving = 0x100,
        Caution = 0x4000,
        CautionWaving = 0x8000,
        Black = 0x10000
    }

    [Flags]
    public enum EngineWarnings
    {
        PitSpeedLimiter = 0x10
    }
}
