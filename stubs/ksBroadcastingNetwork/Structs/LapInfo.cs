// Stands in for the ACC broadcasting library's lap (see ACCUdpRemoteClient.cs).
namespace ksBroadcastingNetwork.Structs
{
    public class LapInfo
    {
        public int? LaptimeMS { get; set; }
    }
}
