// Stands in for the CSGSI library (not served): the other players' section.
namespace CSGSI.Nodes
{
    public class AllPlayersNode : GSIReader.JsonNode
    {
        public AllPlayersNode(string json) : base(json)
        {
        }
    }
}
