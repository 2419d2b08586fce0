// Stands in for the Dota2GSI library (not served): the hero's items section.
namespace Dota2GSI.Nodes
{
    public class Items : GSIReader.JsonNode
    {
        public Items(string json) : base(json)
        {
        }
    }
}
