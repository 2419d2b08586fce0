/*
 * Polls the game's HTTP interface on a timer and publishes each complete result as LatestData. The
 * first poll waits 5000 ms; after a successful pass the timer runs every 15 ms. Any failure sets
 * LatestData to null and falls back to 5000 ms. Each handler stops the timer first and restarts it
 * only if Stop or Dispose has not run; lockObj serializes the fetches.
 */
using GSIReader.Fernbus.Models.CurrentVehicle;
using System;
using System.Collections.Generic;
using System.Timers;
using static System.Net.Mime.MediaTypeNames;

namespace GSIReader.Fernbus.Models
{
    public class FernbusReader : IDisposable
    {
        private Timer PollTimer;
        private object lockObj = new object();
        private object stateLock = new object();
        private bool stopped;
        /// <summary>
        /// Starts as a wrapper with null sections rather than null; only a failed poll makes it
        /// null.
        /// </summary>
        public FernbusWrap LatestData = new FernbusWrap();

        private Queue<(DateTime time, Location location)> Locationqueue = new Queue<(DateTime time, Location location)>();
        private Queue<double> SpeedQueue = new Queue<double>();
        public FernbusReader()
        {
            PollTimer = new Timer(5000);
            PollTimer.Elapsed += PollTimer_Elapsed;
        }

        public void Dispose()
        {
            lock (stateLock)
            {
                stopped = true;
                PollTimer.Stop();
                PollTimer.Dispose();
            }
        }

        public void Start()
        {
            lock (stateLock)
            {
                stopped = false;
                PollTimer.Enabled = true;
            }
        }

        public void Stop()
        {
            lock (stateLock)
            {
                stopped = true;
                PollTimer.Enabled = false;
            }
        }

        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset is on by default, so stopping here keeps a slow poll from running into the
            // next tick.
            PollTimer.Stop();
            lock (lockObj)
            {
                try
                {
                    
                    PollTimer.Interval = 15;
                    // Builds a fresh wrapper each poll so readers never see sections from
                    // different polls.
                    var frame = new FernbusWrap();
                    frame.Mission = FernbusHelper.GetMission();
                    frame.Player = FernbusHelper.GetPlayer();
                    frame.Vehicle = FernbusHelper.GetVehicle();
                    frame.World = FernbusHelper.GetWorld();
                    frame.FrameTime = DateTime.Now;
                    LatestData = frame;
                }
                catch (Exception)
                {
                    PollTimer.Interval = 5000;
                    LatestData = null;
                }
            }
            // Checking stopped under stateLock means a Stop call during a poll prevents the
            // restart.
            lock (stateLock)
            {
                if (!stopped)
                    PollTimer.Start();
            }
        }

        public static double Distance(CurrentVehicle.Location a, CurrentVehicle.Location b)
        {
            // Euclidean distance; example: (0,0,0) to (3,4,0) gives 5.
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2) + Math.Pow(b.Z - a.Z, 2));
        }


    }
}
