/*
 * Team that won the round, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum RoundWinTeam
    {
        Undefined,
        T,
        CT
    }
}
