// Stands in for the Dota2GSI library (not served): the player section.
namespace Dota2GSI.Nodes
{
    public class Player : GSIReader.JsonNode
    {
        public Player(string json = "") : base(json)
        {
            Activity = EnumValue<PlayerActivity>("activity");
            Team = EnumValue<PlayerTeam>("team_name");
        }

        public PlayerActivity Activity { get; }
        public PlayerTeam Team { get; }
    }
}
