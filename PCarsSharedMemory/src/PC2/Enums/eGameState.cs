/*
 * Only playing (2) and paused (3) are named; other codes stay unnamed.
 */
namespace PCarsSharedMemory.PC2.Enums
{
    public enum eGameState
    {
        GAME_INGAME_PLAYING = 2,
        GAME_INGAME_PAUSED = 3,
    }
}
