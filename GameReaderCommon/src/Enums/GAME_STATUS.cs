/*
 * Four game states; OFF is first, so it is the default value.
 */
namespace GameReaderCommon.Enums
{
    public enum GAME_STATUS
    {
        OFF,
        REPLAY,
        LIVE,
        PAUSE
    }
}
