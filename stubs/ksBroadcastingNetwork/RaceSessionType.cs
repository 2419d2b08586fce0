// Stands in for the ACC broadcasting library's session types (see ACCUdpRemoteClient.cs), with the
// game's values.
namespace ksBroadcastingNetwork
{
    public enum RaceSessionType
    {
        Practice = 0,
        Qualifying = 4,
        Superpole = 9,
        Race = 10,
        Hotlap = 11,
        Hotstint = 12,
        HotlapSuperpole = 13,
        Replay = 14
    }
}
