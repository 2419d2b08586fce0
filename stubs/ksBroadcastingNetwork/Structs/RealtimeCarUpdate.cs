// Stands in for the ACC broadcasting library's car update (see ACCUdpRemoteClient.cs). RacePosition
// is not sent by the game; readers work it out.
namespace ksBroadcastingNetwork.Structs
{
    public class RealtimeCarUpdate
    {
        public int CarIndex { get; set; }
        public int DriverIndex { get; set; }
        public CarLocationEnum CarLocation { get; set; }
        public int Kmh { get; set; }
        public int Position { get; set; }
        public int RacePosition { get; set; }
        public float SplinePosition { get; set; }
        public int Laps { get; set; }
        public LapInfo BestSessionLap { get; set; }
        public LapInfo LastLap { get; set; }
        public CarInfo CarEntry { get; set; }
    }
}
