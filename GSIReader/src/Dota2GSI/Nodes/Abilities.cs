// Stands in for the Dota2GSI library (not served): the hero's abilities section.
namespace Dota2GSI.Nodes
{
    public class Abilities : GSIReader.JsonNode
    {
        public Abilities(string json = "") : base(json)
        {
        }
    }
}
