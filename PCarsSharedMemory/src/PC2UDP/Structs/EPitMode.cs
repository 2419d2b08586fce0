/*
 * One-byte pit state of a participant in the timings packet.
 */
namespace PCarsSharedMemory.PC2UDP.Structs
{
    public enum EPitMode : byte
    {
        DrivingIntoPits = 1,
        InPit = 2,
        DrivingOutPits = 3,
        InGarage = 4,
    }
}
