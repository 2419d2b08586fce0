/*
 * Holds a car's name as a string, outside the packet layouts.
 */
namespace PCarsSharedMemory.PC2UDP.Structs
{
    public class VehicleInfo
    {
        public string Name { get; set; }
    }
}
