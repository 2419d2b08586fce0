using System;
using GameReaderCommon;

namespace RfactorReader.AMS
{
    /// <summary>
    /// Reads the rFactor 1 engine plugin's map; a read throws while the map is not open yet.
    /// </summary>
    public class AMSSharedMemoryReader : IDisposable
    {
        public class AMSStructWrapper
        {
            public AMSShared data;
        }

        readonly SharedMemoryReader<AMSShared> reader = new SharedMemoryReader<AMSShared>("$rFactor$");

        public AMSSharedMemoryReader()
        {
            reader.Start();
        }

        /// <summary>
        /// The readers pass false; the block is the same for the driver and the spectator.
        /// </summary>
        public object ReadGameData(bool forSpectator)
        {
            return new AMSStructWrapper { data = reader.Data() };
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
