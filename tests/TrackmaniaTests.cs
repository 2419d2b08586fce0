/*
 * Writes a Trackmania telemetry map with speed 213, runs TrackmaniaManager until it reports that
 * speed, checks the other channels, then exits the reader and expects the game to stop with no new
 * data.
 */
using System.Threading;
using Trackmania;
using Xunit;

[Collection("ManiaPlanet_Telemetry")]
public class TrackmaniaTests
{
    [Fact]
    public void LiveTelemetryFromTheTelemetryMapUntilTheReaderStops()
    {
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(213));
        using (var run = new ManagerRun(typeof(TrackmaniaManager)))
        {
            Assert.True(run.Until(d => d.SpeedKmh == 213));
            var d = run.Last;
            Assert.Equal("2", d.Gear);
            Assert.Equal(7400, d.Rpms);
            Assert.Equal(100, d.Brake);
            Assert.Equal(50, d.Throttle, 3);
            ((TrackmaniaManager)run.Manager).Exit();
            // Waits up to five seconds for the reader to stop.
            Assert.True(SpinWait.SpinUntil(() => !run.Manager.GameData.GameRunning, 5000));
            Assert.Null(run.Manager.GameData.NewData);
        }
    }
}
