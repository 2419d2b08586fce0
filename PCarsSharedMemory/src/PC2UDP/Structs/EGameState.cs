/*
 * Names game state 3, the paused state, of the game state packet.
 */
namespace PCarsSharedMemory.PC2UDP.Structs
{
    public enum EGameState
    {
        Paused = 3,
    }
}
