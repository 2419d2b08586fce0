// Stands in for the ACC broadcasting library's session update (see ACCUdpRemoteClient.cs).
using System;

namespace ksBroadcastingNetwork.Structs
{
    public class RealtimeUpdate
    {
        public RaceSessionType SessionType { get; set; }
        public TimeSpan RemainingTime { get; set; }
        public int AmbientTemp { get; set; }
        public int TrackTemp { get; set; }
    }
}
