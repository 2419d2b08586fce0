/*
 * Unit for IGameManager.LocalTemperatureUnit; Celcius is zero, hence the default.
 */
namespace GameReaderCommon
{
    public enum LocalTemperatureUnit
    {
        Celcius,
        Fahrenheit,
        Kelvin
    }
}
