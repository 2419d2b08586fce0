/*
 * Byte-sized vehicle session state running from Idle (0) through Racing (7) to Finished (9).
 */
namespace KartKraft
{
    public enum VehicleState : byte
    {
        Idle = 0,
        Pits = 1,
        PitGrid = 2,
        Outlap = 3,
        RollingStart = 4,
        FlyingStart = 5,
        StartGrid = 6,
        Racing = 7,
        Retired = 8,
        Finished = 9
    }
}
