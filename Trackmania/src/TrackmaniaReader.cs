/*
 * Connects to the game's named memory-mapped file and copies telemetry out of it. Start launches a
 * timer that retries OpenExisting every second until the mapping exists, then stops itself and
 * marks the reader connected. Data reads the marshalled size of STelemetry from the start of a
 * fresh view and converts those bytes into the struct. memoryStatus is written by the timer
 * callback and read by IsRunning and Data, and Stop returns it to disconnected so reads throw
 * again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Timers;
using Trackmania.MMF;

namespace Trackmania
{
    enum  MEMORY_STATUS
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }
    [DebuggerNonUserCode]
    public class TrackmaniaReader : IDisposable
    {
        private Timer sharedMemoryRetryTimer;
        private MEMORY_STATUS memoryStatus;
        private MemoryMappedFile mmf;

        /// <summary>
        /// Replaced by the constructor before any attempt; change it after construction and before
        /// Start to open another mapping.
        /// </summary>
        public string MMFName = "$Race$";

        public bool IsRunning
        {
            get { return memoryStatus == MEMORY_STATUS.CONNECTED ; }
        }

        public TrackmaniaReader()
        {
            this.MMFName = "ManiaPlanet_Telemetry";
            sharedMemoryRetryTimer = new Timer(1000);
            sharedMemoryRetryTimer.AutoReset = true;
            sharedMemoryRetryTimer.Elapsed += new ElapsedEventHandler(sharedMemoryRetryTimer_Elapsed);
            this.Stop();
        }

        public void Start()
        {
            sharedMemoryRetryTimer.Start();
        }

        void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ConnectToSharedMemory();
        }

        bool ConnectToSharedMemory()
        {
            try
            {
                memoryStatus = MEMORY_STATUS.CONNECTING;
                mmf = MemoryMappedFile.OpenExisting(MMFName);
                sharedMemoryRetryTimer.Stop();
                memoryStatus = MEMORY_STATUS.CONNECTED;
                return true;
            }
            catch(FileNotFoundException)
            {
                // Status is left at CONNECTING with no mapping, so Data still throws and the timer
                // keeps retrying.
                return false;
            }
            
        }

        public void Stop()
        {
            memoryStatus = MEMORY_STATUS.DISCONNECTED;
            sharedMemoryRetryTimer.Stop();            
        }

        public STelemetry Data()
        {
            return ReadMemoryMappedFile<STelemetry>(this.mmf);
        }

        private T ReadMemoryMappedFile<T>(MemoryMappedFile MMF)
        {
            if (memoryStatus ==MEMORY_STATUS.DISCONNECTED || MMF==null)
                throw new GameNotStartedException();

            T retValue;
                using (MemoryMappedViewStream stream = MMF.CreateViewStream())
                using (BinaryReader reader = new BinaryReader(stream))
                { 
                    int size = Marshal.SizeOf(typeof(T));
                    // Pinned so the byte array stays at a fixed address while PtrToStructure
                    // copies it, honoring the ByValArray sizes and packing.
                    GCHandle handle = GCHandle.Alloc(reader.ReadBytes(size), GCHandleType.Pinned);
                    retValue = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                    handle.Free();
                }

            return retValue;
        }

        public void Dispose()
        {
            try
            {
                Stop();
                this.mmf?.Dispose();
                
            }
            catch (Exception)
            {
            }


        }
    }
}
