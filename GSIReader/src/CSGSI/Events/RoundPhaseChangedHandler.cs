/*
 * Signature for handlers that receive the old and new round phase details.
 */
namespace CSGSI.Events
{
    public delegate void RoundPhaseChangedHandler(RoundPhaseChangedEventArgs e);
}
