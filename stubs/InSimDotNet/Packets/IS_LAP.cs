// Stand-in for the InSimDotNet library (not served): the game's IS_LAP (lap time) packet.
using System;

namespace InSimDotNet.Packets
{
    public class IS_LAP
    {
        public TimeSpan LTime { get; set; }
        public TimeSpan ETime { get; set; }
        public int LapsDone { get; set; }
    }
}
