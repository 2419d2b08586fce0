/*
 * Feeds rFactor-family shared memory to the SimHub readers and checks the game properties they
 * publish. RFactorMap writes the rFactor 1 plugin block that both the Automobilista test here and
 * the GTR2 test in SimBinTests read. RFactor2Tests.Write fills the scoring, rules, extended and
 * telemetry maps of the rFactor 2 plugin. Each test switches to a game with GameSwitch.To and
 * stops it in finally, so a failed assertion leaves no game running.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using RfactorReader;
using RfactorReader.AMS;
using SimHub.Plugins;
using Xunit;

/// <summary>
/// Plays the rFactor 1 engine plugin: its block with the player's car and one other.
/// </summary>
internal static class RFactorMap
{
    /// <summary>
    /// Pads the text with NUL characters to size before encoding, so ASCII text fills a fixed field
    /// of exactly size bytes; "Jane" with 32 gives 4 letters and 28 zeros.
    /// </summary>
    public static byte[] Name(string text, int size) => Encoding.UTF8.GetBytes(text.PadRight(size, '\0'));

    public static void Write(float speed)
    {
        var a = new AMSShared
        {
            trackName = Name("Interlagos", 64), speed = speed, gear = 3, engineRPM = 6000, engineMaxRPM = 8500, ambientTemp = 20, trackTemp = 31, inRealtime = 1,
            session = 10, currentET = 130, lapDist = 4300, vehicle = new rfVehicleInfo[64]
        };
        // The player is in slot 0, and a lapStartET of 100 against a currentET of 130 gives the 30
        // s current lap time that the Automobilista test expects.
        a.vehicle[0] = new rfVehicleInfo { isPlayer = 1, place = 1, driverName = Name("Jane", 32), vehicleName = Name("Stock Car:Team", 64), vehicleClass = Name("SC", 32), lapStartET = 100, totalLaps = 2 };
        a.vehicle[1] = new rfVehicleInfo { control = 1, place = 2, driverName = Name("John", 32), vehicleName = Name("Stock Car", 64), vehicleClass = Name("SC", 32) };
        GameMaps.Write("$rFactor$", a);
    }
}

/// <summary>
/// Tests in the "$rFactor$" collection, here and in SimBinTests, run one after another because each
/// of them overwrites the same map.
/// </summary>
[Collection("$rFactor$")]
public class AutomobilistaTests
{
    [Fact]
    public void LiveTelemetryFromThePluginBlock()
    {
        RFactorMap.Write(50);
        var plugins = GameSwitch.To("Automobilista");
        try
        {
            // A speed of 50 m/s is expected as 180 km/h, and CarModel is expected as the part of
            // "Stock Car:Team" before the colon.
            Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 180d), ("GameData.Gear", "3"), ("GameData.Rpms", 6000d), ("GameData.CarModel", "Stock Car"),
                ("GameData.TrackName", "Interlagos"), ("GameData.AirTemperature", 20d), ("GameData.RoadTemperature", 31d), ("GameData.CurrentLapTime", TimeSpan.FromSeconds(30)),
                ("GameData.PlayerName", "Jane"), ("GameData.OpponentsCount", 2), ("GameData.CurrentSectorIndex", 3)));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }
}

[Collection("rFactor2")]
public class RFactor2Tests
{
    /// <summary>
    /// Writes two cars with the same telemetry; torn goes into mVersionUpdateBegin, and a nonzero
    /// value marks the frame that the torn-read test expects the reader to skip.
    /// </summary>
    static void Write(bool withPlayer, float speed, uint torn = 0)
    {
        // Arrays left null are written as zeros.
        var t = new rF2Telemetry { mVersionUpdateBegin = torn, mNumVehicles = 2, mVehicles = new rF2VehicleTelemetry[128] };
        for (var i = 0; i < 2; i++)
        {
            // The tyre temperatures are in kelvin; for 80, 90 and 100 °C the expected front-left
            // value of 90 is both the middle value and the mean.
            var wheel = new rF2Wheel { mTemperature = new[] { 273.15f + 80.0, 273.15f + 90.0, 273.15f + 100.0 } };
            // Forward speed is written as a negative local z velocity, so a speed of 50 comes back
            // as 180 km/h.
            t.mVehicles[i] = new rF2VehicleTelemetry { mID = i, mLocalVel = new rF2Vec3 { z = -speed }, mGear = 4, mEngineRPM = 7000, mEngineMaxRPM = 9000, mWheels = new[] { wheel, wheel, wheel, wheel } };
        }
        var s = new rF2Scoring { mVehicles = new rF2VehicleScoring[128] };
        s.mScoringInfo = new rF2ScoringInfo { mTrackName = RFactorMap.Name("Spa", 64), mNumVehicles = 2, mLapDist = 7000, mInRealtime = 1, mCurrentET = 130, mSession = 10 };
        // When withPlayer is set, car 0 is the player in place 2, which is expected as Position;
        // the spectator test relies on no car being flagged.
        s.mVehicles[0] = new rF2VehicleScoring { mID = 0, mIsPlayer = (byte)(withPlayer ? 1 : 0), mPlace = 2, mLapStartET = 100, mDriverName = RFactorMap.Name("Jane", 32), mVehicleName = RFactorMap.Name("Ferrari 488 #7:Team", 64), mVehicleClass = RFactorMap.Name("GT3", 32) };
        s.mVehicles[1] = new rF2VehicleScoring { mID = 1, mPlace = 1, mLapStartET = 100, mDriverName = RFactorMap.Name("John", 32), mVehicleName = RFactorMap.Name("Audi R8 #9", 64), mVehicleClass = RFactorMap.Name("GT3", 32) };
        var e = new rF2Extended { mPhysics = new rF2PhysicsOptions { mTractionControl = 2 } };
        GameMaps.Write("$rFactor2SMMP_Scoring$", s);
        GameMaps.Write("$rFactor2SMMP_Rules$", new rF2Rules());
        GameMaps.Write("$rFactor2SMMP_Extended$", e);
        GameMaps.Write("$rFactor2SMMP_Telemetry$", t);
    }

    [Fact]
    public void LiveTelemetryKeepsTheLastFrameOverATornRead()
    {
        Write(true, 50);
        var plugins = GameSwitch.To("RFactor2");
        try
        {
            Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 180d), ("GameData.Gear", "4"), ("GameData.Rpms", 7000d), ("GameData.CarModel", "Ferrari 488"),
                ("GameData.TrackName", "Spa"), ("GameData.Position", 2), ("GameData.TCLevel", 2), ("GameData.TyreTemperatureFrontLeft", 90d), ("GameData.PlayerName", "Jane"),
                ("GameData.OpponentsCount", 2), ("GameData.Spectating", false)));
            // A torn frame with a speed of 20 must not replace the 180 km/h already shown.
            Write(true, 20, torn: 1);
            // There is no value to wait for here, so a fixed pause gives the reader time to poll
            // the torn frame before the checks.
            Thread.Sleep(300);
            Assert.Equal(true, plugins.GetPropertyValue("DataCorePlugin.GameRunning"));
            Assert.Equal(180d, plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"));
            // Once the frame is whole again, the new speed of 20 m/s is expected as 72 km/h.
            Write(true, 20);
            Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 72d)));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void SpectatorFollowsTheFirstCarWithoutAPlayer()
    {
        // Without a player flag, the spectator reader is expected to follow car 0 and report no
        // player name.
        Write(false, 50);
        var game = Configuration.Games.Single(i => i.Code == "RFactor2");
        // The reader is chosen before GameSwitch.To so that the switch starts it;
        // Configuration.Games is shared, so finally restores the first reader.
        game.CurrentReader = game.Readers.Single(i => i.SubCode == "Spectator");
        var plugins = GameSwitch.To("RFactor2");
        try
        {
            Assert.IsType<RF2SpectatorManager>(plugins.GameManager);
            Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 180d), ("GameData.Spectating", true), ("GameData.OpponentsCount", 2), ("GameData.PlayerName", null)));
        }
        finally
        {
            GameSwitch.Stop(plugins);
            game.CurrentReader = game.Readers[0];
        }
    }

    [Fact]
    public void SetupInstallsThePluginPackAndEnablesThePlugin()
    {
        // This path is relative to the working folder; the test builds the pack with a single
        // plugin dll and deletes it in finally.
        const string pak = "_Addons\\GamePlugins\\RFactor2\\install.pak";
        var folder = Path.Combine(Path.GetTempPath(), "rf2-" + Guid.NewGuid());
        var settings = Path.Combine(folder, "UserData\\player\\CustomPluginVariables.JSON");
        var game = Configuration.Games.Single(i => i.Code == "RFactor2");
        try
        {
            using (var zip = ZipFile.Open(pak, ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("Bin64/Plugins/rFactor2SharedMemoryMapPlugin64.dll").Open()))
                entry.Write("plugin");
            Directory.CreateDirectory(folder);
            // The plugin entry starts out disabled with a DebugOutputLevel of 3; the key "
            // Enabled" keeps its leading space and is read back under the same name.
            File.WriteAllText(settings, "{ \"rFactor2SharedMemoryMapPlugin64.dll\": { \" Enabled\": 0, \"DebugOutputLevel\": 3 } }");
            game.DetectedInstallPath = folder;
            var install = game.CurrentReader.GetInstallManager();
            Assert.IsType<RF2InstallManager>(install);
            Assert.Equal(GameInstallStatus.NotInstalled, install.GetInstallStatus());
            Assert.True(install.ConfigureGame());
            Assert.Equal(GameInstallStatus.Installed, install.GetInstallStatus());
            var plugin = JObject.Parse(File.ReadAllText(settings))["rFactor2SharedMemoryMapPlugin64.dll"];
            // ConfigureGame is expected to set the flag to 1 and leave DebugOutputLevel at 3.
            Assert.Equal((1, 3), ((int)plugin[" Enabled"], (int)plugin["DebugOutputLevel"]));
        }
        finally
        {
            game.DetectedInstallPath = null;
            File.Delete(pak);
            Directory.Delete(folder, true);
        }
    }
}
