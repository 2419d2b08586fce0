using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GameReaderCommon;
using GameReaderCommon.Replays;
using InputManager;
using LFSReader;
using Microsoft.Win32;
using RBR;
using SimHub.Plugins;
using Xunit;

public class LFSReaderTests
{
    static readonly string Replays = Path.Combine(Path.GetTempPath(), "replays-016");

    static object Value(PluginManager plugins, string name) => plugins.GetPropertyValue("DataCorePlugin.GameData." + name);

    /// <summary>
    /// Waits for an update whose published properties meet the condition; the properties are
    /// published one by one, before this later handler runs.
    /// </summary>
    static bool Until(PluginManager plugins, Func<bool> condition)
    {
        var met = new ManualResetEventSlim();
        DataUpdatedDelegate check = (d, m) => { if (condition()) met.Set(); };
        plugins.GameManager.DataUpdated += check;
        try { return met.Wait(5000); }
        finally { plugins.GameManager.DataUpdated -= check; }
    }

    static SupportedGameReader Reader(string code) => Configuration.Games.Single(i => i.Code == code).CurrentReader;

    /// <summary>
    /// A loopback UDP port whose next port is free too (OutGauge and OutSim).
    /// </summary>
    static int FreePorts()
    {
        while (true)
            using (var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var port = ((IPEndPoint)first.Client.LocalEndPoint).Port;
                try { new UdpClient(new IPEndPoint(IPAddress.Loopback, port + 1)).Close(); return port; }
                catch (SocketException) { }
            }
    }

    static byte[] Bytes(Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        using (var w = new BinaryWriter(stream))
            write(w);
        return stream.ToArray();
    }

    // The game's OutGauge packet (92 bytes): car XRT, RPM 6500, water 85 °C, a quarter tank, every
    // dash light available.
    static byte[] OutGauge(float speed, byte gear, uint showLights) => Bytes(w =>
    {
        w.Write(90000u); w.Write(Encoding.ASCII.GetBytes("XRT\0")); w.Write((ushort)0); w.Write(gear); w.Write((byte)0);
        foreach (var f in new[] { speed, 6500f, 0.8f, 85f, 0.25f, 2f, 90f }) w.Write(f);
        w.Write(uint.MaxValue); w.Write(showLights);
        foreach (var f in new[] { 1f, 0f, 0f }) w.Write(f);
        w.Write(new byte[32]);
    });

    static byte[] Read(NetworkStream stream, int size)
    {
        var packet = new byte[size];
        for (int read = 0, n = 1; read < size && n > 0; read += n = stream.Read(packet, read, size - read)) { }
        return packet;
    }

    [Fact]
    public void LfsTelemetryFromOutGaugeOutSimAndAnInSimLap()
    {
        var insim = new TcpListener(IPAddress.Loopback, 29999);
        insim.Start();
        var forward = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
        Reader("LFS").CurrentUdpForwardPort = ((IPEndPoint)forward.Client.LocalEndPoint).Port.ToString();
        var port = FreePorts();
        var plugins = GameSwitch.To("LFS", Replays, port);
        try
        {
            Assert.True(SpinWait.SpinUntil(insim.Pending, 5000));
            var stream = insim.AcceptTcpClient().GetStream();
            stream.ReadTimeout = 5000;
            Assert.Equal(1, Read(stream, 44)[1]); // IS_ISI
            stream.Write(new byte[] { 4, 3, 0, 0 }, 0, 4); // keep-alive
            Assert.Equal(new byte[] { 4, 3, 0, 0 }, Read(stream, 4));
            var lap = Bytes(w => { w.Write(new byte[] { 20, 24, 0, 1 }); w.Write(61500u); w.Write(120000u); w.Write((ushort)2); w.Write(new byte[6]); });
            var sta = Bytes(w => { w.Write(new byte[] { 28, 5, 0, 0 }); w.Write(1f); w.Write(new byte[9] { 0, 0, 0, 0, 1, 1, 0, 1, 0 }); w.Write((byte)5); w.Write((ushort)0); w.Write(Encoding.ASCII.GetBytes("BL1\0\0\0")); w.Write((ushort)0); });
            stream.Write(lap, 0, lap.Length);
            stream.Write(sta, 0, sta.Length);

            var gauge = OutGauge(10, 3, 1 << 5);
            Loopback.Send(port, gauge);
            Loopback.Send(port + 1, Bytes(w =>
            {
                w.Write(90000u);
                foreach (var f in new[] { 0.1f, 0.2f, 0.3f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f }) w.Write(f);
                w.Write(98304); w.Write(65536); w.Write(-32768);
            }));
            Assert.True(Until(plugins, () => Equals(Value(plugins, "TrackName"), "BL1") && Value(plugins, "CarCoordinates") is double[] c && c[0] != 0));
            Assert.Equal(36, (double)Value(plugins, "SpeedKmh"), 3);
            Assert.Equal("2", Value(plugins, "Gear"));
            Assert.Equal("XRT", Value(plugins, "CarModel"));
            Assert.Equal(2, Value(plugins, "CompletedLaps"));
            Assert.Equal(TimeSpan.FromSeconds(61.5), Value(plugins, "LastLapTime"));
            Assert.Equal(5, Value(plugins, "TotalLaps"));
            Assert.Equal(1, Value(plugins, "TurnIndicatorLeft"));
            Assert.Equal(0, Value(plugins, "IsInPitLane"));
            Assert.Equal(new[] { -1.5, 0.5, 1 }, (double[])Value(plugins, "CarCoordinates"));
            Assert.Equal(28.648, (double)Value(plugins, "OrientationPitch"), 3);
            var from = new IPEndPoint(IPAddress.Any, 0);
            var forwarded = new[] { forward.Receive(ref from), forward.Receive(ref from) }.OrderByDescending(i => i.Length).ToArray();
            Assert.Equal(gauge, forwarded[0]);
            Assert.Equal(64, forwarded[1].Length);
        }
        finally
        {
            GameSwitch.Stop(plugins);
            insim.Stop();
            forward.Close();
            Reader("LFS").CurrentUdpForwardPort = null;
        }
    }

    [Fact]
    public void BeamNgTelemetryFromOutGaugeAfterAPortChange()
    {
        var plugins = GameSwitch.To("BeamNgDrive", Replays, FreePorts());
        try
        {
            var port = FreePorts();
            ((IUDPGame)plugins.GameManager).UDPPort = port;
            Loopback.Send(port, OutGauge(25, 1, 1 << 6));
            Assert.True(Until(plugins, () => Equals(Value(plugins, "Rpms"), 6500d)));
            Assert.Equal(90, (double)Value(plugins, "SpeedKmh"), 3);
            Assert.Equal("N", Value(plugins, "Gear"));
            Assert.Equal(1, Value(plugins, "TurnIndicatorRight"));
            Assert.Equal(0, Value(plugins, "TurnIndicatorLeft"));
            Assert.Equal(0, Value(plugins, "ABSActive"));
            Assert.Equal(85d, Value(plugins, "WaterTemperature"));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void BeamNgSetupWritesTheOutGaugePortIntoTheGameSettings()
    {
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamNG.drive\\settings\\cloud\\game-settings-cloud.ini");
        File.WriteAllText(file, "outgaugeEnabled = false\nfov = 60\n");
        try
        {
            var install = Reader("BeamNgDrive").GetInstallManager();
            Assert.Equal(GameInstallStatus.mismatch, install.GetInstallStatus());
            Assert.True(install.ConfigureGame());
            Assert.Equal(GameInstallStatus.ok, install.GetInstallStatus());
            Assert.Equal(new[] { "outgaugeEnabled = true", "fov = 60", "outgaugePort = " + Reader("BeamNgDrive").CurrentUdpPort }, File.ReadAllLines(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void LfsSetupWritesOutGaugeOutSimAndInSimIntoTheGameFolder()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfs-" + Guid.NewGuid())).FullName;
        var cfg = Path.Combine(folder, "cfg.txt");
        var autoexec = Path.Combine(folder, "data\\script\\autoexec.lfs");
        File.WriteAllText(cfg, "OutGauge Mode 0\nOutSim Port 0\n");
        File.WriteAllText(autoexec, "/view driver\n");
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Live for Speed"))
            key.SetValue(null, folder);
        try
        {
            var install = Reader("LFS").GetInstallManager();
            Assert.Equal(GameInstallStatus.mismatch, install.GetInstallStatus());
            Assert.True(install.ConfigureGame());
            Assert.Equal(GameInstallStatus.ok, install.GetInstallStatus());
            Assert.Contains("OutSim Port " + (Reader("LFS").CurrentUdpPort + 1), File.ReadAllLines(cfg));
            Assert.Equal(new[] { "/view driver", "/say /insim 29999" }, File.ReadAllLines(autoexec));
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Live for Speed");
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void RbrStageTimesSectorsAndPositionFromReplayedFrames()
    {
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Replays, "rbr-" + Guid.NewGuid())).FullName, "stage.replay");
        var writer = new JsonStreamerWriter<RBRData>(file);
        for (int i = 0; i < 50; i++)
            writer.Write(new RBRData { IsRunning = true, RaceEnded = true, RaceTime = i < 10 ? 100 : 105, Split1Time = 30.5f, Track = "Harwood Forest", CarModelId = 4, TrackId = 20, X = 1, Y = 2, Z = 3, Roll = 10, Handbrake = 0.5f });
        writer.Close();
        var plugins = GameSwitch.To("RBR", Replays);
        try
        {
            plugins.GameManager.RequestedReplay = file;
            plugins.GameManager.ReplayMode = ReplayModes.Replay;
            Assert.True(Until(plugins, () => Equals(Value(plugins, "LastLapTime"), TimeSpan.FromSeconds(105))));
            Assert.Equal(TimeSpan.FromSeconds(100), Value(plugins, "BestLapTime"));
            Assert.Equal(1, Value(plugins, "CompletedLaps"));
            Assert.Equal(TimeSpan.Zero, Value(plugins, "CurrentLapTime"));
            Assert.Equal(TimeSpan.FromSeconds(30.5), Value(plugins, "Sector1Time"));
            Assert.Equal(2, Value(plugins, "CurrentSectorIndex"));
            Assert.Equal("Harwood Forest", Value(plugins, "TrackName"));
            Assert.Equal(new[] { 1d, 3, -2 }, (double[])Value(plugins, "CarCoordinates"));
            Assert.Equal(-10d, Value(plugins, "OrientationRoll"));
            Assert.Equal(50d, Value(plugins, "Handbrake"));
        }
        finally
        {
            GameSwitch.Stop(plugins);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }

    [Fact]
    public void RbrRestartActionPressesTheMenuKeysOfTheGameState()
    {
        var manager = (RBRManager)Activator.CreateInstance(Reader("RBR").Type);
        var keys = new List<Keys>();
        Action<Keys, int> record = (key, ms) => keys.Add(key);
        VirtualKeyboard.KeyPressed += record;
        try
        {
            // The action as the program offers it: through the plugin manager over the reader.
            var plugins = new PluginManager(manager, new List<Type>());
            Action restart = () => plugins.TriggerAction("DataCorePlugin.RBR_RestartSession");
            // The frame IsGameRunning keeps from RBRReader.Read (the game's memory).
            var lastData = typeof(RBRManager).GetField("lastData", BindingFlags.NonPublic | BindingFlags.Instance);
            lastData.SetValue(manager, new RBRData { IsRendering = true, GameStateId = 2 });
            restart();
            Assert.Equal(new[] { Keys.Escape }, keys.ToArray());
            keys.Clear();
            lastData.SetValue(manager, new RBRData { IsRendering = true, GameStateId = 1 });
            restart();
            Assert.Equal(new[] { Keys.Escape, Keys.Up, Keys.Up, Keys.Up, Keys.Enter, Keys.Up, Keys.Enter }, keys.ToArray());
        }
        finally
        {
            VirtualKeyboard.KeyPressed -= record;
        }
    }
}
