/*
 * Tests the RaceRoom reader, which is expected to stay not running while only the shared memory
 * map "$R3E" exists and to start once a process named RRRE64 runs. Car and class names are
 * resolved through r3e-data.json under the install path set in the game catalogue. The test also
 * checks sector times and menu detection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameReaderCommon;
using R3E.Data;
using SimHub.Plugins;
using Xunit;

public class R3EReaderTests
{
    static readonly string Folder = Path.Combine(Path.GetTempPath(), "rrre-010");

    /// <summary>
    /// A harmless process under the game's process name: a copy of sleep named RRRE64.
    /// </summary>
    static Process RunGameProcess()
    {
        // Relies on /bin/sleep, so the test needs a Unix-like host. The argument 60 keeps the
        // process alive for the test, and the finally block kills it.
        var exe = Path.Combine(Folder, "RRRE64");
        File.Copy("/bin/sleep", exe, true);
        return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
    }

    static byte[] Name(string name) => Encoding.UTF8.GetBytes(name.PadRight(64, '\0'));

    [Fact]
    public void LiveTelemetryOnceTheGameProcessRunsWithCarNamesFromTheInstall()
    {
        Directory.CreateDirectory(Folder);
        // Class 1703 and model 4596 match the ClassId and ModelId of driver 0, giving the names
        // GT3 and Coupe GT3.
        File.WriteAllText(Path.Combine(Folder, @"Game\GameData\General\r3e-data.json"), "{ \"classes\": { \"1703\": { \"Name\": \"GT3\" } }, \"cars\": { \"4596\": { \"Name\": \"Coupe GT3\" } } }");
        Configuration.Games.Single(i => i.Code == "RRRE").DetectedInstallPath = Folder;
        var s = GameMaps.Sample<Shared>();
        // EngineRps of 7000π/30 rad/s is 7000 rpm, and speed 50 m/s is expected as 180 km/h.
        s.CarSpeed = 50; s.Gear = 3; s.EngineRps = (float)(7000 * Math.PI / 30); s.NumCars = 1; s.Position = 1;
        // In sector 2, only sector 1 is complete: Sector1Time is 30 s and Sector2Time is still
        // null.
        s.TrackSector = 2; s.SectorTimesCurrentSelf.Sector1 = 30; s.SectorTimesCurrentSelf.Sector2 = 60;
        s.VehicleInfo.SlotId = 7; s.VehicleInfo.Name = Name("Coupe GT3");
        s.DriverData[0].Place = 1;
        s.DriverData[0].DriverInfo = new DriverInfo { SlotId = 7, ClassId = 1703, ModelId = 4596, Name = Name("Player") };
        s.DriverData[0].SectorTimeBestSelf = new Sectors { Sector1 = 30, Sector2 = 60, Sector3 = 90 };
        s.DriverData[0].SectorTimePreviousSelf = new Sectors { Sector1 = 31, Sector2 = 62, Sector3 = 94 };
        GameMaps.Write("$R3E", s);
        var plugins = GameSwitch.To("RRRE", Path.Combine(Folder, "Replays"));
        Process game = null;
        try
        {
            // The map exists but no game process runs yet, so GameRunning must stay false.
            Thread.Sleep(1500);
            Assert.Equal(false, plugins.GetPropertyValue("DataCorePlugin.GameRunning"));
            game = RunGameProcess();
            Assert.True(SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin.GameData.CarClass"), "GT3"), 5000));
            Assert.Equal(180, (double)plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"), 2);
            Assert.Equal("3", plugins.GetPropertyValue("DataCorePlugin.GameData.Gear"));
            Assert.Equal(7000, (double)plugins.GetPropertyValue("DataCorePlugin.GameData.Rpms"), 1);
            Assert.Equal("Coupe GT3", plugins.GetPropertyValue("DataCorePlugin.GameData.CarModel"));
            Assert.Equal(TimeSpan.FromSeconds(30), plugins.GetPropertyValue("DataCorePlugin.GameData.Sector1Time"));
            Assert.Null(plugins.GetPropertyValue("DataCorePlugin.GameData.Sector2Time"));
            var player = Assert.Single((List<Opponent>)plugins.GetPropertyValue("DataCorePlugin.GameData.Opponents"));
            Assert.Equal(("Player", "Coupe GT3", "GT3", true), (player.Name, player.CarName, player.CarClass, player.IsPlayer));
            // Sector times are cumulative: the third sector is the lap less the second split.
            Assert.Equal(new double?[] { 30, 32 }, new[] { player.BestLapSector3, player.LastLapSector3 });
            Func<object> inRace = () => plugins.GameManager.GameData.GetType().GetProperty("IsGameInRace").GetValue(plugins.GameManager.GameData);
            Assert.Equal(true, inRace());
            // GameInMenus 1 is expected to turn IsGameInRace false.
            s.GameInMenus = 1;
            GameMaps.Write("$R3E", s);
            Assert.True(SpinWait.SpinUntil(() => Equals(inRace(), false), 5000));
        }
        finally
        {
            GameSwitch.Stop(plugins);
            game?.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
