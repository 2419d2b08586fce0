// Stands in for the ACC broadcasting library's car locations (see ACCUdpRemoteClient.cs), with the
// game's values.
namespace ksBroadcastingNetwork
{
    public enum CarLocationEnum
    {
        NONE,
        Track,
        Pitlane,
        PitEntry,
        PitExit
    }
}
