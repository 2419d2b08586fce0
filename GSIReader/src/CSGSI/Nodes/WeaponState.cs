/*
 * Whether a weapon is active, holstered or reloading, with Undefined as the default.
 */
namespace CSGSI.Nodes
{
    public enum WeaponState
    {
        Undefined,
        Active,
        Holstered,
        Reloading
    }
}
