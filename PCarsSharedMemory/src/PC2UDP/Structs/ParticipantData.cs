/*
 * Holds a participant's name as a string, outside the packet layouts.
 */
namespace PCarsSharedMemory.PC2UDP.Structs
{
    public class ParticipantData
    {
        public string Name { get; set; }
    }
}
