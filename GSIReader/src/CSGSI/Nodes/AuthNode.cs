// Stands in for the CSGSI library (not served): the section with the token the game was set up with.
namespace CSGSI.Nodes
{
    public class AuthNode : GSIReader.JsonNode
    {
        public AuthNode(string json) : base(json)
        {
        }
    }
}
