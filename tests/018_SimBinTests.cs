using System;
using SimBin;
using Xunit;

public class SimBinTests
{
    [Fact]
    public void Race07TelemetryFromTheSharedMap()
    {
        GameMaps.Write("$Race$", new SimBinMMF { rpm = 700, maxEngineRPS = 838, gear = 3, carSpeed = 50, fuel = 30, fuelCapacityLiters = 60, completedLaps = 2, lapTimeBest = 95.5f, lapTimePrevious = -1 });
        using (var run = new ManagerRun(typeof(SIMBINRace07Manager)))
        {
            Assert.True(run.Until(d => d.SpeedKmh > 0));
            var d = run.Last;
            Assert.Equal(180, d.SpeedKmh, 3);
            Assert.Equal("3", d.Gear);
            Assert.Equal(6684.5, d.Rpms, 1);
            Assert.Equal(8002, d.MaxRpm);
            Assert.Equal(50, d.FuelPercent, 3);
            Assert.Equal(3, d.CurrentLap);
            Assert.Equal(TimeSpan.FromSeconds(95.5), d.BestLapTime);
            Assert.Equal(TimeSpan.Zero, d.LastLapTime);
        }
    }
}
