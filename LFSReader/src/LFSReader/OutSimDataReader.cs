/*
 * Receives OutSim UDP packets on a localhost port through an OutSimEx client and keeps the most
 * recent one. The constructor subscribes the packet, timeout and application-exit handlers and
 * connects. Each packet replaces latestData, sets IsRunning and records its arrival time. Reading
 * LatestData marks the feed stopped after more than 3 seconds without packets or after a timeout,
 * reconnects a disconnected client, and returns null while stopped. Disposal releases the client
 * and also runs on application exit.
 */
using GameReaderCommon;
using InSimDotNet.Out;
using System;

namespace LFSReader
{
    public class OutSimDataReader : IDisposable
    {





        public OutSimEx outSim = new OutSimEx();

        InSimDotNet.Out.OutSimEventArgs latestData;
        public OutSimDataReader(int port = 63393)
        {
            // Exceptions are swallowed, so a failed Connect leaves the reader without timeout or
            // exit handling until a LatestData read reconnects.
            try
            {
                Port = port;
                outSim.PacketReceived += packetReceived;
                outSim.Connect("127.0.0.1", Port);
                outSim.TimedOut += OutGauge_TimedOut;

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


        /// <summary>
        /// Unlike the OutGauge reader, every packet is accepted here, with no check on its values.
        /// </summary>
        private void packetReceived(object sender, OutSimEventArgs e)
        {
            latestData = e;
            IsRunning = true;
            latestDataReceived = DateTime.Now;
        }
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        public bool IsRunning { get; private set; }

        public OutSimEventArgs LatestData
        {
            get
            {
                // Example: a packet at 5.0 s read at 8.2 s gives 3.2 > 3, so the read returns
                // null.
                if ((DateTime.Now - latestDataReceived).TotalSeconds > 3)
                {
                    IsRunning = false;
                }

                if (!outSim.IsConnected)
                    outSim.Connect("127.0.0.1", Port);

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
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (outSim != null)
                    {
                        outSim.Dispose();
                        outSim = null;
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
