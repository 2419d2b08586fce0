// Stands in for the ACC broadcasting library's entry-list car (see ACCUdpRemoteClient.cs).
using System.Collections.Generic;

namespace ksBroadcastingNetwork.Structs
{
    public class CarInfo
    {
        public int CarIndex { get; set; }
        public int RaceNumber { get; set; }
        public List<DriverInfo> Drivers { get; } = new List<DriverInfo>();
    }
}
