/*
 * Signature for handlers that receive the details of a bomb defusal.
 */
namespace CSGSI.Events
{
    public delegate void BombDefusedHandler(BombDefusedEventArgs e);
}
