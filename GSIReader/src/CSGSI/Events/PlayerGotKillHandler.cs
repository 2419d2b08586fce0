/*
 * Signature for handlers that receive the details of a kill by a player.
 */
namespace CSGSI.Events
{
    public delegate void PlayerGotKillHandler(PlayerGotKillEventArgs e);
}
