/*
 * Bit flags for a driver's status. Each member is a distinct power of two, so several can be
 * combined.
 */
namespace GSIReader.NascarHeat
{
    using System;

    /// <summary>
    /// Combine with bitwise OR. For example, IS_PLAYER 0x20 with IN_LANE 0x08 gives 0x28.
    /// </summary>
    [Flags]
    public enum TelemetryDriverStatus
    {
        DRIVERSTATUS_PIT_SOON = 1,
        DRIVERSTATUS_PIT_DESIRE = 2,
        DRIVERSTATUS_IN_STALL = 4,
        DRIVERSTATUS_IN_LANE = 8,
        DRIVERSTATUS_WARN_NOCONTROLS = 0x10,
        DRIVERSTATUS_IS_PLAYER = 0x20,
        DRIVERSTATUS_NETCAR_ABANDONED = 0x40,
        DRIVERSTATUS_PITARM_WAVING = 0x80,
        DRIVERSTATUS_PLAYER_STRANDED = 0x100
    }
}
