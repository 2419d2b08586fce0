/*
 * Two timer modes; OneShot is zero and therefore the default.
 */
namespace GameReaderCommon
{
    public enum TimerMode
    {
        OneShot,
        Periodic
    }
}
