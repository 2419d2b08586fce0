/*
 * Team of a player, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum PlayerTeam
    {
        Undefined,
        T,
        CT
    }
}
