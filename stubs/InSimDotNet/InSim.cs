// Stand-in for the InSimDotNet library (not served): InSim TCP client. It sends the game's IS_ISI
// (InSim version 8, sizes in bytes), answers the keep-alive (IS_TINY TINY_NONE) and hands IS_STA,
// IS_RST and IS_LAP packets to the bound handlers on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InSimDotNet.Packets;

namespace InSimDotNet
{
    public class InSim
    {
        const byte ISP_ISI = 1, ISP_TINY = 3, ISP_STA = 5, ISP_RST = 17, ISP_LAP = 24, TINY_NONE = 0;
        readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();
        TcpClient tcp;

        public bool IsConnected { get; private set; }

        public void Bind<TPacket>(PacketHandler<TPacket> handler)
        {
            if (!handlers.TryGetValue(typeof(TPacket), out var list))
                handlers[typeof(TPacket)] = list = new List<Delegate>();
            list.Add(handler);
        }

        /// <summary>
        /// Connects to the game (closing any earlier connection) and initialises InSim; throws when
        /// the game does not answer.
        /// </summary>
        public void Initialize(InSimSettings settings)
        {
            tcp?.Close();
            var c = tcp = new TcpClient();
            c.Connect(settings.Host, settings.Port);
            var isi = new byte[44];
            isi[0] = 44;
            isi[1] = ISP_ISI;
            isi[8] = 8;
            Encoding.ASCII.GetBytes(settings.Admin ?? "", 0, Math.Min(15, (settings.Admin ?? "").Length), isi, 12);
            c.GetStream().Write(isi, 0, isi.Length);
            IsConnected = true;
            new Thread(() => Receive(c)) { IsBackground = true }.Start();
        }

        void Receive(TcpClient c)
        {
            var stream = c.GetStream();
            try
            {
                int size;
                while ((size = stream.ReadByte()) > 0)
                {
                    var p = new byte[size];
                    p[0] = (byte)size;
                    for (int read = 1, n; read < size; read += n)
                        if ((n = stream.Read(p, read, size - read)) == 0) return;
                    if (size < 4) continue;
                    // Of IS_STA only RaceLaps and Track are filled, and of IS_LAP only LTime,
                    // ETime and LapsDone. Every other field keeps its default, unlike InSimDotNet,
                    // which fills every field of these packets.
                    if (p[1] == ISP_TINY && p[3] == TINY_NONE)
                        stream.Write(new byte[] { 4, ISP_TINY, 0, TINY_NONE }, 0, 4);
                    else if (p[1] == ISP_STA && size >= 28)
                        Raise(new IS_STA { RaceLaps = p[17], Track = Text(p, 20, 6) });
                    else if (p[1] == ISP_RST)
                        Raise(new IS_RST());
                    else if (p[1] == ISP_LAP && size >= 20)
                        Raise(new IS_LAP { LTime = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(p, 4)), ETime = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(p, 8)), LapsDone = BitConverter.ToUInt16(p, 12) });
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                c.Close();
                if (c == tcp) IsConnected = false;
            }
        }

        /// <summary>
        /// The text is read as plain ASCII up to the first zero byte. InSimDotNet decodes the
        /// game's strings with their codepage escapes, and this stub leaves those escapes as they
        /// are.
        /// </summary>
        static string Text(byte[] b, int offset, int length)
        {
            var end = Array.IndexOf(b, (byte)0, offset, length);
            return Encoding.ASCII.GetString(b, offset, (end < 0 ? offset + length : end) - offset);
        }

        void Raise<TPacket>(TPacket packet)
        {
            if (handlers.TryGetValue(typeof(TPacket), out var list))
                foreach (PacketHandler<TPacket> handler in list)
                    handler(this, packet);
        }
    }
}
