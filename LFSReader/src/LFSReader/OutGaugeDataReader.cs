/*
 * Receives OutGauge UDP packets on a localhost port through an OutGaugeEx client and keeps the
 * latest packet whose engine temperature or RPM is nonzero. The constructor subscribes the packet,
 * timeout and application-exit handlers and connects. packetReceived stores each accepted packet
 * with its arrival time and sets IsRunning. Reading LatestData marks the feed stopped after more
 * than 3 seconds of silence, reconnects a disconnected client, and returns null while stopped.
 * Disposal releases the client, and it also runs when the Windows Forms application exits.
 */
using GameReaderCommon;
using InSimDotNet.Out;
using System;
using System.Net;

namespace LFSReader
{
    public class OutGaugeDataReader : IUDPForward, IDisposable
    {


        /// <summary>
        /// Packets the client receives are re-sent to these endpoints.
        /// </summary>
        public System.Collections.Generic.List<System.Net.IPEndPoint> UDPForwardTargets
        {
            get
            {
                return outGauge.ForwardTargets;
            }

            set
            {
                outGauge.ForwardTargets = value;
            }
        }

        public OutGaugeEx outGauge = new OutGaugeEx();

        InSimDotNet.Out.OutGaugeEventArgs latestData;
        public OutGaugeDataReader(int port = 63392)
        {
            // Failures are swallowed, so a failed Connect skips the TimedOut and exit
            // subscriptions, IsRunning stays false, and LatestData retries the connection.
            try
            {
                Port = port;
                outGauge.PacketReceived += packetReceived;
                outGauge.Connect("127.0.0.1", Port);
                outGauge.TimedOut += OutGauge_TimedOut;

                System.Windows.Forms.Application.ApplicationExit += Application_ApplicationExit;
            }
            catch
            {

            }
        }

        private void OutGauge_TimedOut(object sender, EventArgs e)
        {
            IsRunning = false;
        }

        bool disposedValue;
        private DateTime latestDataReceived;


        private void packetReceived(object sender, OutGaugeEventArgs e)
        {
            // A packet with zero engine temperature and zero RPM neither replaces latestData nor
            // refreshes the timestamp.
            if (e.EngTemp == 0 && e.RPM == 0)
                return;
            latestData = e;
            IsRunning = true;
            latestDataReceived = DateTime.Now;
        }
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        public bool IsRunning { get; private set; }

        public OutGaugeEventArgs LatestData
        {
            get
            {
                // Example: last packet at 10.0 s, read at 13.5 s, 3.5 > 3, so null is returned
                // although latestData still holds that packet.
                if ((DateTime.Now - latestDataReceived).TotalSeconds > 3)
                {
                    IsRunning = false;
                }

                if (!outGauge.IsConnected)
                    outGauge.Connect("127.0.0.1", Port);

                if (!IsRunning)
                    return null;
                return latestData;
            }
            set
            {
                latestData = value;
            }
        }

        public int Port { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue guard makes a second call a no-op, such as ApplicationExit after
            // an explicit Dispose.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (outGauge != null)
                    {
                        outGauge.Dispose();
                        outGauge = null;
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
