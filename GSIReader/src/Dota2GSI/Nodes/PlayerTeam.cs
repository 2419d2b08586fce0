/*
 * Dota 2 team, where Undefined is 0 and is distinct from the explicit None member.
 */
namespace Dota2GSI.Nodes
{
    public enum PlayerTeam
    {
        Undefined,
        None,
        Dire,
        Radiant
    }
}
