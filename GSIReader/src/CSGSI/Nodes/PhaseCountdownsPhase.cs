/*
 * Phase reported by the countdown node, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum PhaseCountdownsPhase
    {
        Undefined,
        Live,
        Over,
        FreezeTime,
        Defuse,
        Bomb,
        Timeout_T,
        Timeout_CT
    }
}
