using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Values are powers of two, so a game can combine features; None = 0 means no feature.
    /// </summary>
    [Flags]
    public enum GameFeatures
    {
        None = 0,
        Racing = 1,
        Flight = 2,
        Guns = 4,
        Speed = 8,
        RPM = 16
    }
}
