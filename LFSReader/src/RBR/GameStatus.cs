/*
 * Game state codes, with gaps between the values and Unknown at 999.
 */
namespace RBR
{
    public enum GameStatus
    {
        Race = 1,
        PauseMenu = 2,
        RaceIntro = 10,
        Unknown = 999
    }
}
