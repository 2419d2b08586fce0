// Stands in for the CSGSI library (not served): the section naming the game that sent the state.
namespace CSGSI.Nodes
{
    public class ProviderNode : GSIReader.JsonNode
    {
        public ProviderNode(string json) : base(json)
        {
        }
    }
}
