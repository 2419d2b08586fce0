// Stands in for the CSGSI library (not served): the map section.
namespace CSGSI.Nodes
{
    public class MapNode : GSIReader.JsonNode
    {
        public MapNode(string json) : base(json)
        {
            Mode = EnumValue<MapMode>("mode");
            Phase = EnumValue<MapPhase>("phase");
        }

        public MapMode Mode { get; }
        public MapPhase Phase { get; }
    }
}
