using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;
using GameReaderCommon;
using SimHub.Plugins;
using Xunit;

/// <summary>
/// Plays iRacing: rewrites the game's map (header, variable headers, telemetry buffers, session
/// YAML) with a new tick every 30 ms from its own thread, as the game does while it runs.
/// </summary>
internal sealed class IRacingGame : IDisposable
{
    static MemoryMappedFile map;
    readonly Dictionary<string, object> vars;
    readonly Thread thread;
    volatile bool running = true;
    int tick;

    public IRacingGame(Dictionary<string, object> vars)
    {
        this.vars = vars;
        map = map ?? MemoryMappedFile.CreateOrOpen("Local\\IRSDKMemMapFileName", 1 << 16);
        Write();
        thread = new Thread(() => { while (running) { Thread.Sleep(30); Write(); } }) { IsBackground = true };
        thread.Start();
    }

    public const string Session = "---\nWeekendInfo:\n TrackName: spa\n TrackConfigName: Grand Prix\n TrackLength: 6.93 km\n EventType: Race\n" +
        "SessionInfo:\n Sessions:\n - SessionNum: 0\n   SessionLaps: 12\n   SessionType: Race\n   ResultsPositions:\n" +
        "   - Position: 1\n     CarIdx: 1\n     FastestTime: 140.5\n     LastTime: 141.0\n   - Position: 2\n     CarIdx: 0\n     FastestTime: 141.2\n     LastTime: 142.0\n" +
        "SplitTimeInfo:\n Sectors:\n - SectorNum: 0\n   SectorStartPct: 0.000000\n - SectorNum: 1\n   SectorStartPct: 0.400000\n" +
        "DriverInfo:\n DriverCarRedLine: 8000.000\n Drivers:\n - CarIdx: 0\n   UserName: Jane Doe\n   CarNumber: \"7\"\n   CarScreenName: Porsche 911 GT3 R\n   CarClassShortName: GT3\n   IRating: 2100\n" +
        " - CarIdx: 1\n   UserName: John Roe\n   CarNumber: \"9\"\n   CarScreenName: Audi R8 LMS\n   CarClassShortName: GT3\n   IRating: 1800\n" +
        "CarSetup:\n Chassis:\n  InCarDials:\n   TractionControlSwitch: ON\n   TractionControlSetting: 3 (TC)\n...\n";

    public static Dictionary<string, object> Car() => new Dictionary<string, object>
    {
        ["SessionTime"] = 100.0, ["SessionUniqueID"] = 1, ["SessionNum"] = 0, ["SessionFlags"] = 0x28, ["Speed"] = 50f, ["RPM"] = 6500f, ["Gear"] = 3,
        ["PlayerCarIdx"] = 0, ["PlayerCarPosition"] = 2, ["LapDistPct"] = 0.5f, ["LapDist"] = 3465f, ["YawNorth"] = 0f, ["LapCompleted"] = 4, ["OnPitRoad"] = false,
        ["CarIdxLapDistPct"] = new[] { 0.5f, 0.6f }, ["CarIdxOnPitRoad"] = new[] { false, false }, ["CarIdxLapCompleted"] = new[] { 4, 4 },
    };

    /// <summary>
    /// The values change together, in one tick.
    /// </summary>
    public void Set(params (string name, object value)[] values)
    {
        lock (vars)
            foreach (var value in values)
                vars[value.name] = value.value;
    }

    /// <summary>
    /// As the game: two telemetry buffers in turn, the header (with the new tick) written last, so
    /// a reader never sees a new tick over an old buffer. Types: 1 bool, 2 int, 4 float, 5 double.
    /// </summary>
    void Write()
    {
        lock (vars)
        {
            var buffer = new MemoryStream();
            var headers = new MemoryStream();
            var b = new BinaryWriter(buffer);
            var h = new BinaryWriter(headers);
            foreach (var variable in vars)
            {
                var values = variable.Value as Array ?? new[] { variable.Value };
                var first = values.GetValue(0);
                h.Write(first is bool ? 1 : first is int ? 2 : first is float ? 4 : 5); h.Write((int)buffer.Length); h.Write(values.Length); h.Write(0);
                h.Write(Encoding.ASCII.GetBytes(variable.Key.PadRight(32, '\0'))); h.Write(new byte[96]);
                foreach (var value in values)
                    if (value is bool flag) b.Write(flag); else if (value is int i) b.Write(i); else if (value is float f) b.Write(f); else b.Write((double)value);
            }
            var session = Encoding.ASCII.GetBytes(Session);
            int sessionAt = 112 + (int)headers.Length, bufferAt = sessionAt + session.Length, length = (int)buffer.Length;
            var header = new MemoryStream();
            var w = new BinaryWriter(header);
            tick++;
            foreach (var i in new[] { 2, 1, 60, 1, session.Length, sessionAt, (int)headers.Length / 144, 112, 2, length, 0, 0 })
                w.Write(i);
            for (var slot = 0; slot < 2; slot++)
                foreach (var i in new[] { slot == tick % 2 ? tick : tick - 1, bufferAt + slot * length, 0, 0 })
                    w.Write(i);
            using (var view = map.CreateViewStream())
            {
                view.Position = 112;
                view.Write(headers.ToArray(), 0, (int)headers.Length);
                view.Write(session, 0, session.Length);
                view.Position += tick % 2 * length;
                view.Write(buffer.ToArray(), 0, length);
                view.Position = 0;
                view.Write(header.ToArray(), 0, (int)header.Length);
            }
        }
    }

    public void Dispose()
    {
        running = false;
        thread.Join();
    }
}

/// <summary>
/// Waits until the plugin manager shows every expected "DataCorePlugin." property value at once
/// (snapshots are filled while they are read, so values are polled together).
/// </summary>
internal static class Shown
{
    public static bool All(PluginManager plugins, params (string name, object value)[] expected) =>
        SpinWait.SpinUntil(() => expected.All(i => Equals(plugins.GetPropertyValue("DataCorePlugin." + i.name), i.value)), 5000);
}

[Collection("IRSDK")]
public class IRacingReaderTests
{
    [Fact]
    public void LiveTelemetryAndSessionFromTheGameMap()
    {
        File.Delete("PluginsData\\IRacing\\SampleTelemetry.json");
        using (new IRacingGame(IRacingGame.Car()))
        {
            var plugins = GameSwitch.To("IRacing");
            try
            {
                // The program's thread in a culture that writes "6,93": the track length still reads.
                var ticks = 0;
                plugins.GameManager.DataUpdated += (d, m) => { Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); ticks++; };
                Assert.True(SpinWait.SpinUntil(() => ticks > 1, 5000));
                Assert.True(Shown.All(plugins, ("GameData.TrackLength", 6930d), ("GameData.SpeedKmh", 180d), ("GameData.Gear", "3"), ("GameData.MaxRpm", 8000d), ("GameData.Position", 2),
                    ("GameData.CurrentSectorIndex", 2), ("GameData.PlayerName", "Jane Doe"), ("GameData.Flag_Yellow", 1), ("GameRawData.Telemetry.SessionFlagsDetails.IsBlue", true)));
                var raw = (IRacingReader.DataSampleEx)plugins.GameManager.GameData.NewData.GetRawDataObject();
                Assert.Equal("3 (TC)", raw.SessionDataDict["CarSetup.Chassis.InCarDials.TractionControlSetting"]);
                Assert.Equal(1, raw.Telemetry["TractionControlSwitch"]);
                Assert.True(SpinWait.SpinUntil(() => File.Exists("PluginsData\\IRacing\\SampleTelemetry.json"), 5000));
            }
            finally
            {
                GameSwitch.Stop(plugins);
                File.Delete("PluginsData\\IRacing\\SampleTelemetry.json");
                File.Delete("PluginsData\\IRacing\\SampleSessionData.json");
            }
        }
    }

    [Fact]
    public void RecordThenReplayThroughTheStoredForm()
    {
        var folder = Path.Combine(Path.GetTempPath(), "replays-015");
        using (var game = new IRacingGame(IRacingGame.Car()))
        {
            var plugins = GameSwitch.To("IRacing", folder);
            Assert.True(Shown.All(plugins, ("GameData.PlayerName", "Jane Doe")));
            plugins.TriggerAction("DataCorePlugin.ToggleRecord");
            Thread.Sleep(400);
            plugins.TriggerAction("DataCorePlugin.ToggleRecord");
            GameSwitch.Stop(plugins);
            var replay = Assert.Single(plugins.GameManager.GetReplays());

            game.Set(("Speed", 10f));
            plugins = GameSwitch.To("IRacing", folder);
            try
            {
                plugins.GameManager.RequestedReplay = replay.Path;
                plugins.GameManager.ReplayMode = ReplayModes.Playback;
                Assert.True(Shown.All(plugins, ("GameData.SpeedKmh", 180d), ("GameData.Position", 2), ("GameData.TrackName", "spa"), ("GameData.OpponentsCount", 2), ("GameReplay", true)));
            }
            finally
            {
                GameSwitch.Stop(plugins);
                Directory.Delete(folder, true);
            }
        }
    }

    [Fact]
    public void TrackMapFromLapDistanceAndHeading()
    {
        const string file = "PluginsData\\IRacing\\MapLaps\\spa_Grand Prix.json";
        File.Delete(file);
        var car = IRacingGame.Car();
        car["LapCompleted"] = 0; car["LapDistPct"] = 0f; car["LapDist"] = 0f;
        using (var game = new IRacingGame(car))
        {
            var plugins = GameSwitch.To("IRacing");
            try
            {
                // One lap of 1000 m: heading 0 up to half the lap, then a quarter turn.
                foreach (var pct in new[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.95, 0.02 })
                {
                    game.Set(("YawNorth", pct >= 0.5 ? (float)(Math.PI / 2) : 0f), ("LapDist", (float)(pct * 1000)), ("LapDistPct", (float)pct), ("LapCompleted", pct == 0.02 ? 1 : 0));
                    Assert.True(SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin.GameData.CarCoordinates") is double[] c && c[0] == (float)pct, 5000));
                }
                Assert.True(File.Exists(file));
                Assert.Equal(new double[] { 500, 0, 0 }, plugins.GameManager.ToAbsoluteCoordinates(new[] { 0.55, 0, 0 }).Select(i => Math.Round(i, 3)));
                Assert.Equal(new double[] { 500, 0, 200 }, plugins.GameManager.ToAbsoluteCoordinates(new[] { 0.75, 0, 0 }).Select(i => Math.Round(i, 3)));
            }
            finally
            {
                GameSwitch.Stop(plugins);
                File.Delete(file);
            }
        }
    }
}
