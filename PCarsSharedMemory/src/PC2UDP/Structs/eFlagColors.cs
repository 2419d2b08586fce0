/*
 * Numbers flag colours; 5, 8 and 9 have no name, so such values print as bare numbers.
 */
namespace PCarsSharedMemory.PC2UDP.Structs
{
    public enum eFlagColors
    {
        FLAG_COLOUR_GREEN = 1,
        FLAG_COLOUR_BLUE = 2,
        FLAG_COLOUR_WHITE_SLOW_CAR = 3,
        FLAG_COLOUR_WHITE_FINAL_LAP = 4,
        FLAG_COLOUR_YELLOW = 6,
        FLAG_COLOUR_DOUBLE_YELLOW = 7,
        FLAG_COLOUR_BLACK = 10,
        FLAG_COLOUR_CHEQUERED = 11,
    }
}
