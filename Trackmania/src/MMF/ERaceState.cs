/*
 * Race phases; a change from running to finished marks one completed race.
 */
namespace Trackmania.MMF
{
    public enum ERaceState
    {
        ERaceState_BeforeState,
        ERaceState_Running,
        ERaceState_Finished
    }

}
