// Stands in for the ACC broadcasting library's driver (see ACCUdpRemoteClient.cs).
namespace ksBroadcastingNetwork.Structs
{
    public class DriverInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
