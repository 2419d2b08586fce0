// Stands in for the CSGSI library (not served): the round section.
namespace CSGSI.Nodes
{
    public class RoundNode : GSIReader.JsonNode
    {
        public RoundNode(string json) : base(json)
        {
            Phase = EnumValue<RoundPhase>("phase");
            Bomb = EnumValue<BombState>("bomb");
            WinTeam = EnumValue<RoundWinTeam>("win_team");
        }

        public RoundPhase Phase { get; }
        public BombState Bomb { get; }
        public RoundWinTeam WinTeam { get; }
    }
}
