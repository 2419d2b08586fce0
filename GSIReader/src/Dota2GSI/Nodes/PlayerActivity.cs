/*
 * Dota 2 player activity, where Undefined is 0 and so is the default.
 */
namespace Dota2GSI.Nodes
{
    public enum PlayerActivity
    {
        Undefined,
        Menu,
        Playing
    }
}
