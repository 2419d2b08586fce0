// Stands in for the CSGSI library (not served): the section of the player being watched.
namespace CSGSI.Nodes
{
    public class PlayerNode : GSIReader.JsonNode
    {
        public PlayerNode(string json) : base(json)
        {
            Team = EnumValue<PlayerTeam>("team");
            Activity = EnumValue<PlayerActivity>("activity");
            State = new PlayerStateNode(Section("state"));
            Weapons = new WeaponsNode(Section("weapons"));
        }

        public PlayerTeam Team { get; }
        public PlayerActivity Activity { get; }
        public PlayerStateNode State { get; }
        public WeaponsNode Weapons { get; }
    }
}
