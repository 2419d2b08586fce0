/*
 * Status values of the graphics page, numbered zero to three in order.
 */
namespace ACSharedMemory.ACC.MMFModels
{
    public enum AC_STATUS
    {
        AC_OFF,
        AC_REPLAY,
        AC_LIVE,
        AC_PAUSE
    }
}
