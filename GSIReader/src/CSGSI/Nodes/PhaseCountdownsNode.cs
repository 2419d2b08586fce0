// Stands in for the CSGSI library (not served): the phase countdown section.
namespace CSGSI.Nodes
{
    public class PhaseCountdownsNode : GSIReader.JsonNode
    {
        public PhaseCountdownsNode(string json) : base(json)
        {
            Phase = EnumValue<PhaseCountdownsPhase>("phase");
        }

        public PhaseCountdownsPhase Phase { get; }
    }
}
