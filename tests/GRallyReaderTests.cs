/*
 * Writes a gRally telemetry record into the game's named memory map before switching to the game,
 * then checks the published properties and the wheels read back.
 */
using GRallyReader;
using Xunit;

public class GRallyTests
{
    [Fact]
    public void RallyTelemetryFromTheGamesMap()
    {
        var t = GameMaps.Sample<gRally_Telemetry>();
        // Speed 25 shows as 90 km/h (times 3.6), and throttle 0.5 shows as 50.
        t.mIsOnTrack = 1; t.mCarSpeed = 25; t.mEngineRPM = 6000; t.mGear = 2; t.mThrottle = 0.5f; t.mTrackSize = 5200;
        t.mWheel[0].mTreadTemperature[2] = 80;
        GameMaps.Write("Local\\gRally_T", t);
        var plugins = GameSwitch.To("GRally");
        try
        {
            GameProperties.Show(plugins, ("GameData.SpeedKmh", 90d), ("GameData.Rpms", 6000d), ("GameData.Gear", "2"), ("GameData.Throttle", 50d), ("GameData.TyreTemperatureFrontLeftInner", 80d), ("GameData.TrackLength", 5200d));
            Assert.Null(plugins.GetPropertyValue("DataCorePlugin.GameData.TrackName"));
            // Every wheel read back still has three tread temperatures.
            Assert.All(((GRallyManager)plugins.GameManager).GetDataSample().mWheel, w => Assert.Equal(3, w.mTreadTemperature.Length));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }
}
