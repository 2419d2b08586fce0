// Stand-in for the InSimDotNet library (not served): the UDP listener shared by its OutGauge and
// OutSim clients. Each datagram received goes to HandlePacket on a background thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace InSimDotNet.Out
{
    public abstract class OutReceiver : IDisposable
    {
        UdpClient client;

        // Nothing here sets a receive timeout, so this is never raised.
        public event EventHandler TimedOut;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Listens on host:port, the address the game sends its packets to.
        /// </summary>
        public void Connect(string host, int port)
        {
            var c = client = new UdpClient(new IPEndPoint(IPAddress.Parse(host), port));
            IsConnected = true;
            new Thread(() => Receive(c)) { IsBackground = true }.Start();
        }

        void Receive(UdpClient c)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                    HandlePacket(c.Receive(ref from));
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                c.Close();
                if (c == client) IsConnected = false;
            }
        }

        protected abstract void HandlePacket(byte[] buffer);

        public void Dispose()
        {
            IsConnected = false;
            client?.Close();
            client = null;
        }
    }
}
