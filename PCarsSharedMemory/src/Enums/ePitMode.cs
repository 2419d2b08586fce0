/*
 * Pit phases 1 to 3 in order; 0 and other values have no name.
 */
namespace PCarsSharedMemory.Enums
{
    public enum ePitMode
    {
        PIT_MODE_DRIVING_INTO_PITS = 1,
        PIT_MODE_IN_PIT = 2,
        PIT_MODE_DRIVING_OUT_OF_PITS = 3,
    }
}
