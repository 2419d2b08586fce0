/*
 * Stage of the map, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum MapPhase
    {
        Undefined,
        Warmup,
        Live,
        Intermission,
        GameOver
    }
}
