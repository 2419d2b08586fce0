// Stand-in for the RaceRoom SDK's session type enum (R3E.Constant.Session, not served): the game
// writes the session type as this number.
namespace R3E.Constant
{
    public enum Session
    {
        Unavailable = -1,
        Practice = 0,
        Qualify = 1,
        Race = 2,
        Warmup = 3,
    }
}
