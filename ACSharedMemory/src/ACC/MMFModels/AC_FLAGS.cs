/*
 * Flag values of the graphics page; member order sets each value, counting up from zero.
 */
namespace ACSharedMemory.ACC.MMFModels
{
    public enum AC_FLAGS
    {
        ACC_NO_FLAG,
        ACC_BLUE_FLAG,
        ACC_YELLOW_FLAG,
        ACC_BLACK_FLAG,
        ACC_WHITE_FLAG,
        ACC_CHECKERED_FLAG,
        ACC_PENALTY_FLAG,
        ACC_GREEN_FLAG,
        ACC_ORANGE_FLAG
    }
}
