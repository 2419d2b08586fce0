/*
 * Stage of the current round, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum RoundPhase
    {
        Undefined,
        Live,
        Over,
        FreezeTime
    }
}
