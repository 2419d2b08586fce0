/*
 * Polls once a second to open the named memory-mapped file, then copies a snapshot of it into a
 * PCars2APIStruct on each GetData call. Start arms the retry timer, and a successful open stops it
 * and marks the reader connected. Each read copies the marshalled size of the struct from the
 * start of the mapping into a pinned array and converts it. Any read failure disposes the mapping,
 * marks the reader disconnected, restarts polling and throws GameNotStartedException. The mapping
 * is held in a static field, so all instances share it.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Timers;
using GameReaderCommon;
using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Models;

namespace PCarsSharedMemory.PC2.Reader
{
    class GameNotStartedException : Exception {
        public GameNotStartedException()
            : base("Shared Memory not connected, is Assetto Corsa running and have you run assettoCorsa.Start()?"){}
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public partial class PCars2Reader : IDisposable
    {
        /// <summary>
        /// Static, so every instance reads whichever mapping was opened most recently.
        /// </summary>
        private static MemoryMappedFile memoryMappedFile;
        private static GCHandle handle;
        private static int sharedmemorysize = 0;
        private static byte[] sharedMemoryReadBuffer;
        private static bool isSharedMemoryInitialised = false;
        private Timer sharedMemoryRetryTimer;
        /// <summary>
        /// Goes from DISCONNECTED to CONNECTING to CONNECTED in ConnectToSharedMemory, and back to
        /// DISCONNECTED through Stop or a failed read.
        /// </summary>
        private MEMORY_STATUS memoryStatus;

        public bool IsRunning => memoryStatus == MEMORY_STATUS.CONNECTED;

        public PCars2Reader()
        {
            sharedMemoryRetryTimer = new Timer(1000); //try to connect every second
            sharedMemoryRetryTimer.AutoReset = true;
            sharedMemoryRetryTimer.Elapsed += sharedMemoryRetryTimer_Elapsed;

            // Leaves a new reader disconnected with its timer idle until Start is called.
            Stop();
        }

        public void Stop() {
            memoryStatus = MEMORY_STATUS.DISCONNECTED;
            sharedMemoryRetryTimer.Stop();
        }

        public void Start()
        {
            sharedMemoryRetryTimer.Start(); // start trying to connect
        }

        private void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ConnectToSharedMemory();
        }

        [global::System.Diagnostics.DebuggerHidden]
        private bool ConnectToSharedMemory()
        {
            try
            {
                // If OpenExisting throws FileNotFoundException, the status stays CONNECTING and
                // the timer fires again a second later.
                memoryStatus = MEMORY_STATUS.CONNECTING;
                memoryMappedFile = MemoryMappedFile.OpenExisting("$pcars2$");
                sharedMemoryRetryTimer.Stop();
                memoryStatus = MEMORY_STATUS.CONNECTED;
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each call takes a fresh copy of the whole struct, so later changes in shared memory
        /// never alter an earlier result.
        /// </summary>
        public PCars2APIStruct GetData() {
            return ReadMemoryMappedFile<PCars2APIStruct>(memoryMappedFile);
        }

        [HandleProcessCorruptedStateExceptions]
        private T ReadMemoryMappedFile<T>(MemoryMappedFile MMF) {
            // Only DISCONNECTED is refused, so a CONNECTING reader still reads if the static
            // mapping is set.
            if (memoryStatus == MEMORY_STATUS.DISCONNECTED || MMF == null) {
                throw new GameNotStartedException();
            }

            try {
                using (var accessor = MMF.CreateViewStream()) {
                    using (BinaryReader binreader = new BinaryReader(accessor))
                    {
                        int bytesize = Marshal.SizeOf(typeof(T));
                        var byteArray = binreader.ReadBytes(bytesize);
                        // Pinning stops the array from moving while PtrToStructure copies it into
                        // a new T.
                        var bytehandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
                        var temp = (T)Marshal.PtrToStructure(bytehandle.AddrOfPinnedObject(), typeof(T));
                        bytehandle.Free();
                        return temp;
                    }
                }
            }
            catch (AccessViolationException ex) {
                SimHub.Logging.Current.Error(ex);
                try { MMF.Dispose(); } catch { }
                memoryStatus = MEMORY_STATUS.DISCONNECTED;
                sharedMemoryRetryTimer.Start();
                throw new GameNotStartedException();
            } catch(Exception ex) {
                SimHub.Logging.Current.Error(ex);
                try { MMF.Dispose(); } catch { }
                memoryStatus = MEMORY_STATUS.DISCONNECTED;
                sharedMemoryRetryTimer.Start();
                throw new GameNotStartedException();
            }
        }

        /// <summary>
        /// Acts the same as Stop: polling ends and the status becomes DISCONNECTED, so later reads
        /// throw.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }

}
