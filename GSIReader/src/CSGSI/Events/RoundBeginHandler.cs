/*
 * Signature for handlers that receive the details of a round beginning.
 */
namespace CSGSI.Events
{
    public delegate void RoundBeginHandler(RoundBeginEventArgs e);
}
