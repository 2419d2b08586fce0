namespace ACSharedMemory.MMFModels
{
    /// <summary>
    /// Values as the game writes them; the readers show the names without the AC_ prefix.
    /// </summary>
    public enum AC_SESSION_TYPE
    {
        AC_UNKNOWN = -1,
        AC_PRACTICE,
        AC_QUALIFY,
        AC_RACE,
        AC_HOTLAP,
        AC_TIME_ATTACK,
        AC_DRIFT,
        AC_DRAG
    }
}
