// Stands in for the ACC broadcasting client library (not served): a UDP link to the game's
// broadcasting port that registers when asked and hands what the game sends to MessageHandler.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ksBroadcastingNetwork
{
    public class ACCUdpRemoteClient : IDisposable
    {
        readonly UdpClient udp = new UdpClient();
        readonly string connectionPassword, commandPassword;
        readonly int msUpdateInterval;
        volatile bool gameRunning, disposed;
        DateTime lastRegistration;

        public ACCUdpRemoteClient(string ip, int port, string displayName, string connectionPassword, string commandPassword, int msUpdateInterval)
        {
            Port = port;
            this.connectionPassword = connectionPassword;
            this.commandPassword = commandPassword;
            this.msUpdateInterval = msUpdateInterval;
            MessageHandler = new BroadcastingMessageHandler(displayName, Send);
            udp.Connect(ip, port);
            new Thread(Receive) { IsBackground = true, Name = "ACC broadcasting " + port }.Start();
        }

        public int Port { get; }

        public DateTime LastDataReceived { get; private set; }

        public BroadcastingMessageHandler MessageHandler { get; }

        /// <summary>
        /// AutoConnect registers only while the game is said to be running.
        /// </summary>
        public void SetStatus(bool gameRunning) => this.gameRunning = gameRunning;

        /// <summary>
        /// Registers when not connected, or when the game sent nothing for 5 s (it was restarted);
        /// at most once a second.
        /// </summary>
        public void AutoConnect()
        {
            var connected = MessageHandler.ConnectionId >= 0 && (DateTime.Now - LastDataReceived).TotalSeconds < 5;
            if (!gameRunning || connected || (DateTime.Now - lastRegistration).TotalSeconds < 1)
                return;
            lastRegistration = DateTime.Now;
            MessageHandler.Register(connectionPassword, msUpdateInterval, commandPassword);
        }

        public void Disconnect() => MessageHandler.Disconnect();

        public void Dispose()
        {
            disposed = true;
            udp.Close();
        }

        void Send(byte[] message)
        {
            try { udp.Send(message, message.Length); }
            catch (SocketException) { } // the game is not listening
        }

        void Receive()
        {
            while (!disposed)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var message = udp.Receive(ref from);
                    LastDataReceived = DateTime.Now;
                    MessageHandler.Process(message);
                }
                catch (Exception)
                {
                    // The game's port is closed, or a message was cut short: keep listening.
                }
            }
        }
    }
}
