// Stands in for the CSGSI library (not served): one weapon of the player.
namespace CSGSI.Nodes
{
    public class WeaponNode : GSIReader.JsonNode
    {
        public WeaponNode(string json) : base(json)
        {
            Name = (string)Json["name"];
            Type = EnumValue<WeaponType>("type");
            State = EnumValue<WeaponState>("state");
            AmmoClip = Number("ammo_clip");
        }

        public string Name { get; }
        public WeaponType Type { get; }
        public WeaponState State { get; }
        public int AmmoClip { get; }
    }
}
