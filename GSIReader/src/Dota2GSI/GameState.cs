// Stands in for the Dota2GSI library (not served): one posted game state, split into its nodes.
using Dota2GSI.Nodes;

namespace Dota2GSI
{
    public class GameState : GSIReader.JsonNode
    {
        public GameState(string json) : base(json)
        {
            // Section returns an empty string for a missing key, so every node here is always
            // constructed: a post without, for example, a map section still gets an empty Map
            // whose values read as their defaults.
            Abilities = new Abilities(Section("abilities"));
            Auth = new Auth(Section("auth"));
            Hero = new Hero(Section("hero"));
            Map = new Map(Section("map"));
            Items = new Items(Section("items"));
            Player = new Player(Section("player"));
            Provider = new Provider(Section("provider"));
        }

        /// <summary>
        /// These are get-only and set only in the constructor, so a GameState stays one fixed
        /// snapshot of a single post.
        /// </summary>
        public Abilities Abilities { get; }
        public Auth Auth { get; }
        public Hero Hero { get; }
        public Map Map { get; }
        public Items Items { get; }
        public Player Player { get; }
        public Provider Provider { get; }
    }
}
