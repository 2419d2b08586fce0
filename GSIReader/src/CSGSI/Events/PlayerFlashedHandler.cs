/*
 * Signature for handlers that receive the details of a player being flashed.
 */
namespace CSGSI.Events
{
    public delegate void PlayerFlashedHandler(PlayerFlashedEventArgs e);
}
