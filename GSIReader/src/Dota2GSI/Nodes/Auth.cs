// Stands in for the Dota2GSI library (not served): the section with the token the game was set up with.
namespace Dota2GSI.Nodes
{
    public class Auth : GSIReader.JsonNode
    {
        public Auth(string json) : base(json)
        {
        }
    }
}
