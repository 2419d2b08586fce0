/*
 * Flag values of the graphics page, numbered from zero in order.
 */
namespace ACSharedMemory.MMFModels
{
    public enum AC_FLAGS
    {
        AC_NO_FLAG,
        AC_BLUE_FLAG,
        AC_YELLOW_FLAG,
        AC_BLACK_FLAG,
        AC_WHITE_FLAG,
        AC_CHECKERED_FLAG,
        AC_PENALTY_FLAG
    }
}
