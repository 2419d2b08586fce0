using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Timers;

namespace GameReaderCommon
{
    public enum MEMORY_STATUS
    {
        /// <summary>
        /// Not attached to any existing shared memory or attempted to connect and failed
        /// </summary>
        DISCONNECTED,
        /// <summary>
        /// Attempting to connect to shared memory
        /// </summary>
        CONNECTING,
        /// <summary>
        /// Connected to shared memory
        /// </summary>
        CONNECTED
    }

    internal class GameNotStartedException : Exception
    {
        public GameNotStartedException() : base("Shared Memory not connected")
        { }
    }

    [DebuggerNonUserCode]
    public class SharedMemoryReader<T> : IDisposable
    {
        /// <summary>
        /// Secons wait between sharednmemory connection attempt
        /// </summary>
        System.Timers.Timer sharedMemoryRetryTimer;

        public bool IsRunning { get => memoryStatus == MEMORY_STATUS.CONNECTED; }

        /// <summary>
        /// Status of shared memory
        /// <br />
        /// Check object state before we access the MemoryMappedFile,
        /// If state is DISCONNECTED the MMF may be unavailable (not open or closed)
        /// </summary>
        MEMORY_STATUS memoryStatus;

        /// <summary>
        /// Access to mapped file IO
        /// </summary>
        MemoryMappedFile mmf;

        public string MMFName = "$Race$";

        /// <summary>
        /// The reader starts DISCONNECTED with the timer stopped, and nothing is opened until
        /// Start.
        /// </summary>
        public SharedMemoryReader(string mmfName)
        {
            MMFName = mmfName;

            // initialize
            sharedMemoryRetryTimer = new Timer(1000);
            // Fires every 1000 ms and keeps repeating until a connection succeeds, which stops it.
            sharedMemoryRetryTimer.AutoReset = true;
            sharedMemoryRetryTimer.Elapsed += sharedMemoryRetryTimer_Elapsed;

            // kill everything
            Stop();
        }

        public void Start()
        {
            this.sharedMemoryRetryTimer.Start();
        }

        private void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ConnectToSharedMemory();
        }

        /// <summary>
        /// Opens the memory-mapped file, if one exists for the specified <see cref="MMFName"/>.
        /// </summary>
        /// <returns>True if connected, False if unable.</returns>
        private bool ConnectToSharedMemory()
        {
            // While no map has been opened, reads keep throwing, even during this CONNECTING
            // state.
            memoryStatus = MEMORY_STATUS.CONNECTING;
            try
            {
                // open memory file, if there is one, do nothing
                mmf = MemoryMappedFile.OpenExisting(MMFName);
                sharedMemoryRetryTimer.Stop();
                memoryStatus = MEMORY_STATUS.CONNECTED;
                return true;
            }
            catch (FileNotFoundException)
            {
                // A missing map is the normal not-yet-started case, and the timer keeps retrying.
                // Other exceptions are not caught here.
                return false;
            }
        }

        /// <summary>
        /// Marks the reader DISCONNECTED, so Data throws until a later connection succeeds.
        /// </summary>
        public void Stop()
        {
            memoryStatus = MEMORY_STATUS.DISCONNECTED;

            // has to be stopped otherwise will report someone is already reading memory map file
            this.sharedMemoryRetryTimer.Stop();
        }

        /// <summary>
        /// Throws GameNotStartedException if no map is open or the reader is DISCONNECTED. Each
        /// call maps a fresh view and copies out one T.
        /// </summary>
        public T Data()
        {
            return ReadMemoryMappedFile(mmf);
        }

        private T ReadMemoryMappedFile(MemoryMappedFile MMF)
        {
            if (memoryStatus == MEMORY_STATUS.DISCONNECTED || MMF == null)
                throw new GameNotStartedException();
            T mmfData;
            using (MemoryMappedViewStream stream = MMF.CreateViewStream())
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // pin down the mmf and marshall it to readable data
                    int size = Marshal.SizeOf(typeof(T));
                    // Reads Marshal.SizeOf(T) bytes from the start of the map. The buffer is
                    // pinned so it cannot move while PtrToStructure copies from its address. The
                    // result does not share the buffer, so the handle is freed right after.
                    var dataptr = GCHandle.Alloc(reader.ReadBytes(size), GCHandleType.Pinned);
                    mmfData = (T)Marshal.PtrToStructure(dataptr.AddrOfPinnedObject(), typeof(T));
                    dataptr.Free();
                }
            }
            return mmfData;
        }

        /// <summary>
        /// Disposing stops the reader, the same as Stop, and releases the timer and any open map.
        /// </summary>
        public void Dispose()
        {
            Stop();
            sharedMemoryRetryTimer.Dispose();
            mmf?.Dispose();
        }
    }
}
