// Stands in for the CSGSI library (not served): the player's weapons section.
using System.Collections.Generic;
using System.Linq;

namespace CSGSI.Nodes
{
    /// <summary>
    /// The game lists the weapons as weapon_0, weapon_1...; the one in hand is Active (or
    /// Reloading).
    /// </summary>
    public class WeaponsNode : GSIReader.JsonNode
    {
        internal List<WeaponNode> _weapons;

        public WeaponsNode(string json) : base(json)
        {
            _weapons = Json.Properties().Where(i => i.Name.StartsWith("weapon_")).Select(i => new WeaponNode(i.Value.ToString())).ToList();
        }

        public WeaponNode ActiveWeapon => _weapons.FirstOrDefault(i => i.State == WeaponState.Active || i.State == WeaponState.Reloading);
    }
}
