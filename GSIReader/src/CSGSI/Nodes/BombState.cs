/*
 * Bomb status, where Undefined is 0 and so is the default value.
 */
namespace CSGSI.Nodes
{
    public enum BombState
    {
        Undefined,
        Planted,
        Exploded,
        Defused
    }
}
