// Stands in for the CSGSI library (not served): the listener the game posts its state to.
namespace CSGSI
{
    /// <summary>
    /// CurrentGameState starts empty, then holds the last posted state; NewGameState is raised
    /// for each one.
    /// </summary>
    public class GameStateListener : GSIReader.GameStateHttpListener
    {
        public GameStateListener(int port) : base(port)
        {
        }

        public event NewGameStateHandler NewGameState;

        public GameState CurrentGameState { get; private set; } = new GameState("");

        protected override void OnGameState(string json)
        {
            CurrentGameState = new GameState(json);
            NewGameState?.Invoke(CurrentGameState);
        }
    }
}
