/*
 * Signature for handlers that receive each newly parsed Dota 2 game state.
 */
namespace Dota2GSI
{
    public delegate void NewGameStateHandler(GameState gamestate);
}
