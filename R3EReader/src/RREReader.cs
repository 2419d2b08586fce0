using GameReaderCommon;

namespace R3EReader
{
    /// <summary>
    /// Reads the block RaceRoom writes to its "$R3E" shared memory.
    /// </summary>
    public class RREReader : SharedMemoryReader<R3E.Data.Shared>
    {
        public RREReader() : base("$R3E")
        {
        }
    }
}
