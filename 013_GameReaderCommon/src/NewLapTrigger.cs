using System;

namespace GameReaderCommon
{
    /// <summary>
    /// There is no zero member; the lowest used bit is 2, so a default value matches neither
    /// trigger.
    /// </summary>
    [Flags]
    public enum NewLapTrigger
    {
        LapTime = 1 << 1,
        LapNumber = 1 << 2
    }
}
