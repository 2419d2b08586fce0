// Stands in for the iRacingSDK library's listener: reads the memory map the game writes (header,
// variable headers, rotating telemetry buffers, session YAML) and raises NewData once per new
// telemetry tick, on its own thread.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace iRacingSDK
{
    public static class iRacing
    {
        const string MapName = "Local\\IRSDKMemMapFileName";
        const int HeaderSize = 48, VarBufSize = 16, VarHeaderSize = 144;
        static readonly object sync = new object();
        static Thread thread;
        static volatile bool listening;

        public static event Action<DataSample> NewData;

        public static void StartListening()
        {
            lock (sync)
            {
                if (listening)
                    return;
                thread?.Join();
                listening = true;
                thread = new Thread(Listen) { IsBackground = true, Name = "iRacingSDK" };
                thread.Start();
            }
        }

        public static void StopListening()
        {
            listening = false;
        }

        static void Listen()
        {
            MemoryMappedFile file = null;
            MemoryMappedViewAccessor map = null;
            int lastTick = -1, lastUpdate = -1;
            SessionData session = null;
            while (listening)
            {
                try
                {
                    if (map == null)
                        map = (file = MemoryMappedFile.OpenExisting(MapName)).CreateViewAccessor();
                    // Status bit 1: the game is connected and writing.
                    if ((map.ReadInt32(4) & 1) == 0) { Thread.Sleep(100); continue; }
                    int numVars = map.ReadInt32(24), varHeaderOffset = map.ReadInt32(28), numBuf = map.ReadInt32(32);
                    // The newest of the rotating buffers is the one with the highest tick count.
                    int latest = 0;
                    for (int i = 1; i < numBuf; i++)
                        if (map.ReadInt32(HeaderSize + i * VarBufSize) > map.ReadInt32(HeaderSize + latest * VarBufSize))
                            latest = i;
                    int tick = map.ReadInt32(HeaderSize + latest * VarBufSize), bufOffset = map.ReadInt32(HeaderSize + latest * VarBufSize + 4);
                    // Polls every 5 ms for a new tick, where the iRacing SDK waits on the
                    // data-valid event the game signals after each update.
                    if (tick == lastTick) { Thread.Sleep(5); continue; }

                    var telemetry = new Telemetry();
                    for (int v = 0; v < numVars; v++)
                    {
                        long h = varHeaderOffset + v * VarHeaderSize;
                        telemetry[ReadText(map, h + 16, 32)] = ReadValue(map, bufOffset + map.ReadInt32(h + 4), map.ReadInt32(h), map.ReadInt32(h + 8));
                    }
                    // A buffer the game rewrote while it was read is read again.
                    if (map.ReadInt32(HeaderSize + latest * VarBufSize) != tick)
                        continue;
                    int update = map.ReadInt32(12);
                    if (update != lastUpdate || session == null)
                    {
                        session = DataFeed.DeserialiseSessionInfo(ReadText(map, map.ReadInt32(20), map.ReadInt32(16)), update);
                        lastUpdate = update;
                    }
                    lastTick = tick;
                    telemetry.Session = session;
                    NewData?.Invoke(new DataSample { Telemetry = telemetry, SessionData = session });
                }
                catch (FileNotFoundException)
                {
                    Thread.Sleep(1000);
                }
                catch (Exception)
                {
                    map?.Dispose();
                    file?.Dispose();
                    map = null;
                    Thread.Sleep(1000);
                }
            }
            map?.Dispose();
            file?.Dispose();
        }

        /// <summary>
        /// Variable types: 0 char, 1 bool, 2 int, 3 bit field, 4 float, 5 double; count above 1 is
        /// an array.
        /// </summary>
        static object ReadValue(MemoryMappedViewAccessor map, long at, int type, int count)
        {
            switch (type)
            {
                case 0: return count == 1 ? (object)map.ReadByte(at) : ReadArray<byte>(map, at, count);
                case 1: return count == 1 ? (object)(map.ReadByte(at) != 0) : Array.ConvertAll(ReadArray<byte>(map, at, count), b => b != 0);
                case 4: return count == 1 ? (object)map.ReadSingle(at) : ReadArray<float>(map, at, count);
                case 5: return count == 1 ? (object)map.ReadDouble(at) : ReadArray<double>(map, at, count);
                default: return count == 1 ? (object)map.ReadInt32(at) : ReadArray<int>(map, at, count);
            }
        }

        static T[] ReadArray<T>(MemoryMappedViewAccessor map, long at, int count) where T : struct
        {
            var values = new T[count];
            map.ReadArray(at, values, 0, count);
            return values;
        }

        /// <summary>
        /// Text up to the first zero byte, in the game's Latin-1 encoding.
        /// </summary>
        static string ReadText(MemoryMappedViewAccessor map, long at, int length)
        {
            var bytes = ReadArray<byte>(map, at, length);
            var end = Array.IndexOf(bytes, (byte)0);
            return Encoding.GetEncoding("ISO-8859-1").GetString(bytes, 0, end < 0 ? length : end);
        }
    }
}
