/*
 * Unit for IGameManager.LocalPressureUnit; Psi is zero, hence the default.
 */
namespace GameReaderCommon
{
    public enum LocalPressureUnit
    {
        Psi,
        Kpa,
        Bar
    }
}
