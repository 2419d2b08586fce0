// Stands in for the CSGSI library (not served): one posted game state, split into its nodes.
using CSGSI.Nodes;

namespace CSGSI
{
    public class GameState : GSIReader.JsonNode
    {
        /// <summary>
        /// Each section's JSON text becomes its own node. A missing section gives an empty string,
        /// so that node reads every value as its default. The empty json that GameStateListener
        /// starts with therefore gives a state whose nodes all hold default values.
        /// </summary>
        public GameState(string json) : base(json)
        {
            AllPlayers = new AllPlayersNode(Section("allplayers"));
            Auth = new AuthNode(Section("auth"));
            Map = new MapNode(Section("map"));
            PhaseCountdowns = new PhaseCountdownsNode(Section("phase_countdowns"));
            Player = new PlayerNode(Section("player"));
            Provider = new ProviderNode(Section("provider"));
            Round = new RoundNode(Section("round"));
        }

        public AllPlayersNode AllPlayers { get; }
        public AuthNode Auth { get; }
        public MapNode Map { get; }
        public PhaseCountdownsNode PhaseCountdowns { get; }
        public PlayerNode Player { get; }
        public ProviderNode Provider { get; }
        public RoundNode Round { get; }
    }
}
