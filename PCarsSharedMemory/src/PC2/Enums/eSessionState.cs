/*
 * Session types coded 0 to 6; zero is SESSION_INVALID, so a default value reads as invalid.
 */
namespace PCarsSharedMemory.PC2.Enums
{
    public enum eSessionState
    {
        SESSION_INVALID = 0,
        SESSION_PRACTICE = 1,
        SESSION_TEST = 2,
        SESSION_QUALIFY = 3,
        SESSION_FORMATION_LAP = 4,
        SESSION_RACE = 5,
        SESSION_TIME_ATTACK = 6,
    }
}
