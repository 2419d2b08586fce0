// Stands in for the CSGSI library (not served): the player's state section.
namespace CSGSI.Nodes
{
    public class PlayerStateNode : GSIReader.JsonNode
    {
        public PlayerStateNode(string json) : base(json)
        {
            RoundKills = Number("round_kills");
        }

        public int RoundKills { get; }
    }
}
