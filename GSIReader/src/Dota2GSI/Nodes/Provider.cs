// Stands in for the Dota2GSI library (not served): the section naming the game that sent the state.
namespace Dota2GSI.Nodes
{
    public class Provider : GSIReader.JsonNode
    {
        public Provider(string json = "") : base(json)
        {
        }
    }
}
