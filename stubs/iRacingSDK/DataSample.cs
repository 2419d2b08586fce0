// Stands in for the iRacingSDK library's DataSample: one telemetry tick with the session data in
// force at that tick.
namespace iRacingSDK
{
    public class DataSample
    {
        public Telemetry Telemetry { get; set; }
        public SessionData SessionData { get; set; }
    }
}
