// Stands in for the ACC broadcasting library's track data (see ACCUdpRemoteClient.cs).
namespace ksBroadcastingNetwork.Structs
{
    public class TrackData
    {
        public string TrackName { get; set; }
        public int TrackMeters { get; set; }
    }
}
