/*
 * Game mode of the current map, where Undefined is 0 and so is the default.
 */
namespace CSGSI.Nodes
{
    public enum MapMode
    {
        Undefined,
        Casual,
        Competitive,
        DeathMatch,
        GunGameProgressive,
        GunGameTRBomb,
        CoopMission,
        ScrimComp2v2,
        Custom,
        Survival
    }
}
