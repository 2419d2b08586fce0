/*
 * What the player is doing, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum PlayerActivity
    {
        Undefined,
        Menu,
        Playing,
        TextInput
    }
}
