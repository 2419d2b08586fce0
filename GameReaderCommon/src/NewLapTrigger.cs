using System;

namespace GameReaderCommon
{
    /// <summary>
    /// There is no zero member; the lowest used bit is 2, so a default value matches no trigger.
    /// LapDistance follows the player's lap distance, CustomLine the track statistics provider's
    /// position on the track; both count a lap when the position wraps past the line.
    /// </summary>
    [Flags]
    public enum NewLapTrigger
    {
        LapTime = 1 << 1,
        LapNumber = 1 << 2,
        CustomLine = 1 << 3,
        LapDistance = 1 << 4
    }
}
