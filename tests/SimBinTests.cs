/*
 * Checks the SimBin readers: Race 07 read directly from its shared map through ManagerRun, GTR2
 * through the rFactor 1 block that RFactorMap writes, and the GTR2 legacy install manager on a
 * temporary folder of player profiles.
 */
using System;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimBin;
using SimHub.Plugins;
using Xunit;

/// <summary>
/// Shares the collection with the rFactor tests because the GTR2 test overwrites the "$rFactor$"
/// map.
/// </summary>
[Collection("$rFactor$")]
public class SimBinTests
{
    [Fact]
    public void Race07TelemetryFromTheSharedMap()
    {
        // rpm and maxEngineRPS are in radians per second: 700 × 60 / 2π ≈ 6684.5 RPM, and 838
        // gives about 8002. Fuel of 30 out of 60 is 50 %, 2 completed laps make lap 3, and a
        // previous lap time of -1 is expected as zero.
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

    [Fact]
    public void GTR2ThroughTheRFactor1Reader()
    {
        // A speed of 40 m/s gives the expected 144 km/h.
        RFactorMap.Write(40);
        var plugins = GameSwitch.To("GTR2");
        try
        {
            Assert.IsType<SIMBINGTR2Manager>(plugins.GameManager);
            Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 144d), ("GameData.Gear", "3"), ("GameData.TrackName", "Interlagos"), ("GameData.PlayerName", "Jane")));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void GTR2LegacySetupTurnsOnSharedMemoryInEveryProfile()
    {
        var folder = Path.Combine(Path.GetTempPath(), "gtr2-" + Guid.NewGuid());
        var game = Configuration.Games.Single(i => i.Code == "GTR2");
        try
        {
            foreach (var name in new[] { "Jane", "John" })
            {
                Directory.CreateDirectory(Path.Combine(folder, "UserData", name));
                // Jane's profile already has shared memory turned on and John's has it off, so the
                // install only needs configuration.
                File.WriteAllText(Path.Combine(folder, "UserData", name, name + ".PLR"), "Write Shared Memory=\"" + (name == "Jane" ? 1 : 0) + "\"\n");
            }
            game.DetectedInstallPath = folder;
            var install = game.Readers.Single(i => i.SubCode == "Legacy").GetInstallManager();
            Assert.IsType<GTR2InstallManager>(install);
            Assert.Equal(GameInstallStatus.RequiresConfiguration, install.GetInstallStatus());
            Assert.True(install.ConfigureGame());
            Assert.Equal(GameInstallStatus.ReadyToRun, install.GetInstallStatus());
            // John's file is rewritten to 1 with nothing else changed.
            Assert.Equal("Write Shared Memory=\"1\"\n", File.ReadAllText(Path.Combine(folder, "UserData", "John", "John.PLR")));
        }
        finally
        {
            game.DetectedInstallPath = null;
            Directory.Delete(folder, true);
        }
    }
}
