/*
 * Receives UDP telemetry for a game reader on one background thread. The constructor binds a
 * UdpClient to the port and starts a loop that, for each datagram, forwards the raw bytes to the
 * configured targets, converts them with the subclass's Convert and stores the result with a
 * timestamp. Managers poll LatestData, IsRunning and IsPaused from their own thread. Any bind,
 * receive or convert failure resets the timestamp, and the loop tries again. Dispose stops the
 * loop, aborts the thread and closes the socket.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
namespace GSIReader.UDP
{
    public abstract class UDPTelemetryReaderBase<T> : IUDPForward, IDisposable
    {
        public abstract T Convert(byte[] data);

        private T latestData;
        private Thread telemCaptureThread;
        private UdpClient udpSocket;
        private bool disposedValue;

        private int port;
        private UDPFordarder forwarder = new UDPFordarder();
        /// <summary>
        /// Bytes are forwarded before Convert runs, so datagrams that fail to decode still reach
        /// these targets.
        /// </summary>
        public List<IPEndPoint> UDPForwardTargets { get => forwarder.ForwardTargets; set => forwarder.ForwardTargets = value; }

        private IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        public int UdpPort => port;

        /// <summary>
        /// Swallows any exception, so a reader is always constructed. A failed bind leaves the
        /// socket null for FetchData to retry.
        /// </summary>
        public UDPTelemetryReaderBase(int port)
        {
            try
            {
                this.port = port;
                InitUdp(port);
                StartListening();
            }
            catch { }
        }

        /// <summary>
        /// Creates the socket only when none exists and the reader is not disposed. A bind failure,
        /// such as a port already in use, leaves it null; Receive then throws, and the loop catches
        /// that and retries on its next pass.
        /// </summary>
        private void InitUdp(int port)
        {

            try
            {
                if (udpSocket == null && !disposedValue)
                {
                    udpSocket = new UdpClient(port);
                }

            }
            catch
            {
                udpSocket = null;
            }


        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// True when the last decoded datagram is under 10 seconds old. At DateTime.MinValue,
        /// before any data or after an error, it is false.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (DateTime.Now - LatestDataReceived).TotalSeconds < 10;
            }
        }

        /// <summary>
        /// True after 2 seconds of silence, so from 2 to 10 seconds both IsRunning and IsPaused
        /// hold.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return (DateTime.Now - LatestDataReceived).TotalSeconds > 2;
            }
        }


        public DateTime LatestDataReceived { get; private set; }

        /// <summary>
        /// A plain field shared between the receive thread and pollers without a lock. Readers get
        /// whichever complete sample was assigned last.
        /// </summary>
        public T LatestData { get => latestData; set => latestData = value; }

        private void FetchData()
        {
            while (!disposedValue)
            {
                InitUdp(port);
                try
                {
                    var ep = new IPEndPoint(IPAddress.Any, port);
                    // Blocks until a datagram arrives from any sender or the socket is closed;
                    // closing makes it throw.
                    Byte[] receivedBytes = udpSocket.Receive(ref ep);

                    forwarder.Forward(receivedBytes);
                    var convertedData = Convert(receivedBytes);

                    // The timestamp is set only after a successful Convert. A failing datagram
                    // resets it to MinValue but keeps the previous LatestData.
                    LatestDataReceived = DateTime.Now;
                    LatestData = convertedData;
                }
                catch (Exception)
                {
                    LatestDataReceived = DateTime.MinValue;
                }
            }
        }

        private void StartListening()
        {
            // The null check means only one receive thread ever exists per reader. As a background
            // thread it does not keep the process alive.
            if (telemCaptureThread == null)
            {
                telemCaptureThread = new Thread(new ThreadStart(FetchData));
                telemCaptureThread.IsBackground = true;

                telemCaptureThread.Start();
            }

        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag is set before the thread and socket are torn down, so FetchData's loop
                // condition and InitUdp stop recreating the socket. A second call does nothing.
                disposedValue = true;

                if (disposing)
                {
                    if (telemCaptureThread != null)
                    {
                        telemCaptureThread.Abort();
                        telemCaptureThread = null;
                    }

                    if (udpSocket != null)
                    {
                        // Closing the socket also unblocks a Receive that is still waiting.
                        try { udpSocket.Close(); }
                        catch { }
                        udpSocket = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
