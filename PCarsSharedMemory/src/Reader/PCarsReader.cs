using GameReaderCommon;
using PCarsSharedMemory.Models;

namespace PCarsSharedMemory.Reader
{
    /// <summary>
    /// Reads the block Project CARS writes to its "$pcars$" shared memory.
    /// </summary>
    public class PCarsReader : SharedMemoryReader<PCarsAPIStruct>
    {
        public PCarsReader() : base("$pcars$")
        {
        }

        public PCarsAPIStruct GetData() => Data();
    }
}
