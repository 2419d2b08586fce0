/*
 * The field client serves as both socket and run flag. Start sets it and starts a loop bound to
 * that socket. Stop clears it and then closes the socket, so the blocked Receive throws. The loop
 * skips logging that error, because udp no longer equals client, and then exits.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using static SimHub.Logging;

namespace PCarsSharedMemory
{
    /// <summary>
    /// Receives the game's UDP datagrams on a port in a background thread, forwards each one
    /// unchanged to the forward targets, then hands it to Received.
    /// </summary>
    public abstract class UdpReceiver : IDisposable
    {
        readonly UDPFordarder forwarder = new UDPFordarder();
        /// <summary>
        /// It is volatile so the listener thread sees Stop's null at once.
        /// </summary>
        volatile UdpClient client;

        protected UdpReceiver(int port)
        {
            Port = port;
        }

        public int Port { get; }

        public List<IPEndPoint> ForwardTargets
        {
            get => forwarder.ForwardTargets;
            // A null list is stored as an empty list.
            set => forwarder.ForwardTargets = value ?? new List<IPEndPoint>();
        }

        public void Start()
        {
            // This is ignored while running; after Stop, a new call binds a fresh socket and
            // thread.
            if (client != null)
                return;
            var udp = client = new UdpClient(Port);
            new Thread(() => Listen(udp)) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void Stop()
        {
            var udp = client;
            // It is cleared before closing so the loop can tell that the exception that follows
            // comes from Stop.
            client = null;
            udp?.Close();
        }

        public void Dispose() => Stop();

        void Listen(UdpClient udp)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (udp == client)
            {
                try
                {
                    var data = udp.Receive(ref from);
                    forwarder.Forward(data);
                    // This runs on the listener thread; a throw in Received is logged and the loop
                    // goes on with the next datagram.
                    Received(data);
                }
                catch (Exception e)
                {
                    if (udp == client)
                        Current.Error(GetType().Name + " on port " + Port + ": " + e.Message);
                }
            }
        }

        protected abstract void Received(byte[] data);

        /// <summary>
        /// The packet layout T read from the datagram; a short datagram leaves the rest zero.
        /// </summary>
        protected static T Read<T>(byte[] data)
        {
            var buffer = new byte[Marshal.SizeOf(typeof(T))];
            // For example, a 10-byte datagram read into a 20-byte layout fills 10 bytes and leaves
            // the rest zero; a longer datagram is cut to 20.
            Array.Copy(data, buffer, Math.Min(data.Length, buffer.Length));
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
