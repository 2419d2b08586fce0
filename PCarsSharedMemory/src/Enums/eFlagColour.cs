/*
 * Flag colour codes; 0 and 5 have no member, so ToString gives digits.
 */
namespace PCarsSharedMemory.Enums
{
    public enum eFlagColour
    {
        Green = 1,
        Blue = 2,
        White = 3,
        Yellow = 4,
        Black = 6,
        Checkered = 7,
    }
}
