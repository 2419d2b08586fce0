/*
 * Unit for IGameManager.LocalSpeedUnit; Kmh is zero, hence the default.
 */
namespace GameReaderCommon
{
    public enum LocalSpeedUnit
    {
        Kmh,
        Mph,
    }
}
