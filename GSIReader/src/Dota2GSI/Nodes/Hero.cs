// Stands in for the Dota2GSI library (not served): the hero section.
namespace Dota2GSI.Nodes
{
    public class Hero : GSIReader.JsonNode
    {
        public Hero(string json) : base(json)
        {
        }
    }
}
