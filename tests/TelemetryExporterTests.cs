using System;
using System.Threading;
using SimHub.Plugins;
using Xunit;

public class TelemetryExporterTests
{
    static bool Until(PluginManager plugins, string property, object value) => SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin." + property), value), 5000);
    static bool Near(PluginManager plugins, string property, double value) => SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin." + property) is double v && Math.Abs(v - value) < 0.01, 5000);

    /// <summary>
    /// The mod, loaded and driven by its example host, sends each GUI frame to 127.0.0.1:11080,
    /// where the NASCAR Heat reader of the catalogue listens.
    /// </summary>
    [Fact]
    public void NascarHeatReaderGetsTheModsTelemetry()
    {
        var plugins = GameSwitch.To("NascarHeat4");
        TelemetryHost.Program.StartRace();
        TelemetryExporter.Loader.Load();
        try
        {
            Assert.True(SpinWait.SpinUntil(() =>
            {
                TelemetryHost.Program.Frame();
                Thread.Sleep(20);
                return Equals(plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"), 180d);
            }, 10000));
            Assert.True(Until(plugins, "GameData.Gear", "4"));
            Assert.True(Until(plugins, "GameData.CompletedLaps", 2));
            // 10.5 of 18 US gallons: 39.8 of 68.2 litres.
            Assert.True(Near(plugins, "GameData.MaxFuel", 68.22));
            Assert.True(Near(plugins, "GameData.Fuel", 39.795));
            Assert.True(Until(plugins, "GameData.TrackName", "Daytona International Speedway"));
            Assert.True(Until(plugins, "GameRawData.DriverName", "Player"));
            // The host's wear is 0.1 at the front and 0.2 at the rear.
            Assert.True(Until(plugins, "GameData.TyreWearFrontLeft", 10d));
            Assert.True(Until(plugins, "GameData.TyreWearRearLeft", 20d));
        }
        finally
        {
            TelemetryExporter.Loader.Unload();
            GameSwitch.Stop(plugins);
        }
    }
}
