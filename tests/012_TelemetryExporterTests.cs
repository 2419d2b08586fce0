using System.Threading;
using Xunit;

public class TelemetryExporterTests
{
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
            Assert.Equal("4", plugins.GetPropertyValue("DataCorePlugin.GameData.Gear"));
            Assert.Equal(2, plugins.GetPropertyValue("DataCorePlugin.GameData.CompletedLaps"));
            Assert.Equal(68d, plugins.GetPropertyValue("DataCorePlugin.GameData.MaxFuel"));
            Assert.Equal("Daytona International Speedway", plugins.GetPropertyValue("DataCorePlugin.GameData.TrackName"));
            Assert.True(SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin.GameRawData.DriverName"), "Player"), 5000));
            Assert.NotEqual(plugins.GetPropertyValue("DataCorePlugin.GameData.TyreWearFrontLeft"), plugins.GetPropertyValue("DataCorePlugin.GameData.TyreWearRearLeft"));
        }
        finally
        {
            TelemetryExporter.Loader.Unload();
            GameSwitch.Stop(plugins);
        }
    }
}
