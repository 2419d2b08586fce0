/*
 * Signature for handlers that receive the details of a round ending.
 */
namespace CSGSI.Events
{
    public delegate void RoundEndHandler(RoundEndEventArgs e);
}
