/*
 * Game lifecycle states; running and paused both count as being in a race.
 */
namespace Trackmania.MMF
{
    public enum EGameState
    {
        EState_Starting,
        EState_Menus,
        EState_Running,
        EState_Paused
    }

}
