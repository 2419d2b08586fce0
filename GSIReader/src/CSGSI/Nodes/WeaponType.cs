/*
 * Category of a weapon, where Undefined is 0 and so is the default value.
 */
namespace CSGSI.Nodes
{
    public enum WeaponType
    {
        Undefined,
        Rifle,
        SniperRifle,
        SubmachineGun,
        Shotgun,
        MachineGun,
        Pistol,
        Knife,
        Grenade,
        C4,
        StackableItem
    }
}
