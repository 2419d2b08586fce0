/*
 * Unit for IGameManager.LocalFuelUnit; Liters is zero, hence the default.
 */
namespace GameReaderCommon
{
    public enum LocalFuelUnit
    {
        Liters,
        Gallons,
    }
}
