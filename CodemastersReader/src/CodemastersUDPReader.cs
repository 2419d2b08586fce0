/*
 * Receives the game's telemetry datagrams on a background thread, hands each to the forwarder,
 * then decodes it into LatestData and stamps LatestDataReceived. The constructor opens the socket
 * and starts that thread. If opening fails, the error is logged, client stays null and no thread
 * runs, so LatestDataReceived stays at DateTime.MinValue. Dispose closes the socket, which ends
 * the receive loop.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CodemastersReader
{
    /// <summary>
    /// Listens on the UDP port the install managers point the game at, forwards each datagram and
    /// keeps the latest one. A port that cannot be opened is logged and nothing arrives.
    /// </summary>
    public class CodemastersUDPReader : IDisposable, IUDPForward
    {
        readonly UdpClient client;
        readonly UDPFordarder forwarder = new UDPFordarder();

        public List<IPEndPoint> UDPForwardTargets { get => forwarder.ForwardTargets; set => forwarder.ForwardTargets = value; }
        public CodemastersPacket LatestData { get; private set; }
        public DateTime LatestDataReceived { get; private set; } = DateTime.MinValue;

        public CodemastersUDPReader(int port)
        {
            try
            {
                client = new UdpClient(port);
                new Thread(Receive) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error("Can't listen on UDP port " + port + ": " + e.Message);
            }
        }

        void Receive()
        {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] datagram;
                try
                {
                    datagram = client.Receive(ref sender);
                }
                catch (SocketException)
                {
                    // A socket error loses only this datagram; the loop goes on listening.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    // Closing the client in Dispose makes Receive throw here, which ends the
                    // background thread.
                    return;
                }
                forwarder.Forward(datagram);
                // LatestData is set before its time stamp, so a fresh stamp is only written after
                // the packet it belongs to.
                LatestData = CodemastersPacket.FromBytes(datagram);
                LatestDataReceived = DateTime.Now;
            }
        }

        public void Dispose()
        {
            client?.Close();
        }
    }
}
