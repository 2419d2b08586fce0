/*
 * Light, Adaptive and Fat take 0 to 2; Unknown is fixed at 999.
 */
namespace GameReaderCommon.Enums
{
    public enum HoldMode
    {
        Light,
        Adaptive,
        Fat,
        Unknown=999,
    }
}
