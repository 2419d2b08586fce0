// Stands in for the Dota2GSI library (not served): the map section.
namespace Dota2GSI.Nodes
{
    public class Map : GSIReader.JsonNode
    {
        public Map(string json = "") : base(json)
        {
        }
    }
}
