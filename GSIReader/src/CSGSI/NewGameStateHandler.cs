/*
 * Signature for handlers that receive each newly parsed CSGSI game state.
 */
namespace CSGSI
{
    public delegate void NewGameStateHandler(GameState gs);
}
