using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameReaderCommon;
using SimBin;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.DataCore;
using Trackmania;
using Trackmania.MMF;
using Xunit;

// The program runs one game and one plugin manager at a time; so do the tests (they share the
// PluginsData files and the games' fixed local ports).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Switches to a game as MainWindow.ChangeGame does: catalogue entry, reader, UDP port and forwards
/// (when the reader listens and a port is given), plugin manager, Start, and its ToggleRecord action.
/// </summary>
internal static class GameSwitch
{
    /// <summary>
    /// First throws if the catalogue has no entry with that code.
    /// </summary>
    public static PluginManager To(string code, string replayPath = "Replays", int udpPort = 0)
    {
        var game = Configuration.Games.First(i => i.Code == code);
        var manager = (IGameManager)Activator.CreateInstance(game.CurrentReader.Type);
        manager.SetGameName(game.Code);
        manager.ReplayPath = replayPath;
        manager.DetectedInstallPath = game.DetectedInstallPath;
        // The UDP port and forwards are set only for a reader that listens and only when a port is
        // given; the tests with port 0 keep the reader's defaults.
        if (manager is IUDPGame udp && udpPort > 0)
        {
            // The port goes into the catalogue entry first and is read back from it, so the
            // manager gets the value as the entry stores it.
            game.CurrentReader.CurrentUdpPort = udpPort;
            udp.UDPPort = game.CurrentReader.CurrentUdpPort;
            if (manager is IUDPForward forward) forward.UDPForwardTargets = game.CurrentReader.GetUdpForwards();
        }
        // Blocks on the asynchronous plugin search.
        var plugins = new PluginManager(manager, PluginFinder.GetUserPluginsAsync().Result);
        game.Instance = manager;
        // After each data update, the interval is reset from the game's latency, so the trial
        // state checked in the licence test sets how often the game is read.
        manager.DataUpdated += (d, m) => manager.UpdateInterval = game.GetLatency();
        // Process names are added before Start so the running manager has them.
        manager.AddProcessNames(game.ProcessNames);
        manager.Start();
        // Any mode other than Record, not only Live, flips to Record.
        plugins.AddAction<DataCorePlugin>("ToggleRecord", (p, a) => manager.ReplayMode = manager.ReplayMode == ReplayModes.Record ? ReplayModes.Live : ReplayModes.Record);
        return plugins;
    }

    public static void Stop(PluginManager plugins)
    {
        // The game manager is stopped before the plugin manager ends.
        plugins.GameManager.Stop();
        plugins.End(false);
    }
}

/// <summary>
/// The game's side of a UDP link on this machine.
/// </summary>
internal static class Loopback
{
    /// <summary>
    /// Binding to port 0 lets the operating system choose; the socket is closed on return, so the
    /// port is free but not reserved.
    /// </summary>
    public static int FreePort()
    {
        using (var udp = new UdpClient(0))
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
    }

    /// <summary>
    /// All datagrams go through one socket, in order, to the loopback address.
    /// </summary>
    public static void Send(int port, params byte[][] datagrams)
    {
        using (var udp = new UdpClient())
            foreach (var datagram in datagrams)
                udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
    }
}

[Collection("ManiaPlanet_Telemetry")]
public class PluginsTests
{
    static readonly string Replays = Path.Combine(Path.GetTempPath(), "replays-024");

    /// <summary>
    /// xUnit creates a new instance for each test, so each one starts without the mappings saved by
    /// earlier tests or runs.
    /// </summary>
    public PluginsTests() => File.Delete("PluginsData\\PluginManagerSettings.json");

    static PluginManager SwitchTo(string code) => GameSwitch.To(code, Replays);

    /// <summary>
    /// Also removes the replay folder a test may have created.
    /// </summary>
    static void Stop(PluginManager plugins)
    {
        GameSwitch.Stop(plugins);
        if (Directory.Exists(Replays))
            Directory.Delete(Replays, true);
    }

    [Fact]
    public void SwitchingToAGamePublishesItsDataAsProperties()
    {
        // The map is written before the switch so the reader finds data as soon as it starts.
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(213));
        var plugins = SwitchTo("Trackmania");
        try
        {
            Assert.True(SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"), 213d), 5000));
            Assert.Equal("2", plugins.GetPropertyValue("DataCorePlugin.GameData.Gear"));
            Assert.Equal(true, plugins.GetPropertyValue("DataCorePlugin.GameRunning"));
            // The raw value keeps the game's type, a uint, while GameData.SpeedKmh is a double.
            Assert.True(SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin.GameRawData.Vehicle.SpeedMeter"), 213u), 5000));
            Assert.True((double)plugins.GetPropertyValue("DataCorePlugin.DataUpdateFps") > 0);
        }
        finally
        {
            Stop(plugins);
        }
    }

    [Fact]
    public void MappedInputAndToggleRecordActionFlipTheReplayMode()
    {
        var plugins = SwitchTo("Trackmania");
        try
        {
            // The mapping fires only on a long press.
            plugins.Settings.InputActionMapping.Add(new InputMapping { Trigger = "PluginsTests.Button", Target = "DataCorePlugin.ToggleRecord", PressType = PressType.Long });
            plugins.TriggerInput("Button", typeof(PluginsTests), PressType.Short);
            // A short press does not match the long-press mapping, so the mode stays Live.
            Assert.Equal(ReplayModes.Live, plugins.GameManager.ReplayMode);
            plugins.TriggerInputPress("Button", typeof(PluginsTests));
            // A 600 ms hold between press and release is long enough to count as a long press.
            Thread.Sleep(600);
            plugins.TriggerInputRelease("Button", typeof(PluginsTests));
            Assert.Equal(ReplayModes.Record, plugins.GameManager.ReplayMode);
            plugins.TriggerAction("DataCorePlugin.ToggleRecord");
            Assert.Equal(ReplayModes.Live, plugins.GameManager.ReplayMode);
        }
        finally
        {
            Stop(plugins);
        }
    }

    [Fact]
    public void GameEventRunsTheActionsMappedForThisGameOnly()
    {
        // The sample record is written first; only the later Trackmania(100) record, written after
        // both mappings exist, makes GameStarted fire.
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Sample<STelemetry>());
        var plugins = SwitchTo("Trackmania");
        try
        {
            int here = 0, elsewhere = 0;
            plugins.AddAction<PluginsTests>("Here", (p, a) => here++);
            plugins.AddAction<PluginsTests>("Elsewhere", (p, a) => elsewhere++);
            plugins.Settings.EventActionMapping.Add(new Mapping { Trigger = "DataCorePlugin.GameStarted", Target = "PluginsTests.Here" });
            // This mapping is limited to GTR, so it must not run while Trackmania is the game.
            plugins.Settings.EventActionMapping.Add(new Mapping { Trigger = "DataCorePlugin.GameStarted", Target = "PluginsTests.Elsewhere", GameRestriction = new SupportedGameList { "GTR" } });
            GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(100));
            Assert.True(SpinWait.SpinUntil(() => here == 1, 5000));
            Assert.Equal(0, elsewhere);
        }
        finally
        {
            Stop(plugins);
        }
    }

    [Fact]
    public void LicenceStandInRefusesAKeyAndKeepsTheReducedSpeedUntilATrial()
    {
        LicenseManager.SetKey("Licensed to: Someone\r\nKey: 0123456789ABCDEF");
        Assert.False(LicenseManager.IsValid);
        Assert.Null(LicenseManager.LicensedTo);
        var game = Configuration.Games.First();
        // Without a licence, the latency is 100; after StartTrial, it falls below 20.
        Assert.Equal(100, game.GetLatency());
        game.StartTrial();
        Assert.True(game.GetLatency() < 20);
    }

    [Fact]
    public void MappingsSurviveASaveAndAReload()
    {
        // Both plugin managers share one game manager; the first saves the mappings when it ends
        // and the second loads them.
        var manager = new TrackmaniaManager();
        var first = new PluginManager(manager, new List<Type>());
        first.Settings.InputActionMapping.Add(new InputMapping { Trigger = "CLI.A", Target = "X.Y", PressType = PressType.Long, GameRestriction = new SupportedGameList { "Trackmania" } });
        first.Settings.EventActionMapping.Add(new Mapping { Trigger = "DataCorePlugin.NewLap", Target = "X.Z" });
        first.End(false);
        var second = new PluginManager(manager, new List<Type>());
        var input = Assert.Single(second.Settings.InputActionMapping);
        Assert.Equal(("CLI.A", "X.Y", PressType.Long, "Trackmania"), (input.Trigger, input.Target, input.PressType, Assert.Single(input.GameRestriction)));
        Assert.Equal("X.Z", Assert.Single(second.Settings.EventActionMapping).Target);
        second.End(false);
        manager.Stop();
    }

    [Fact]
    public void ExposureAttributesDecideNamesVisibilityAndSupport()
    {
        var manager = new TrackmaniaManager();
        // The properties come from the exposure attributes on the game data, which decide names,
        // visibility, aliases and support.
        var properties = new PluginManager(manager, new List<Type>()).GeneratedProperties;
        manager.Stop();
        Assert.False(properties.ContainsKey("DataCorePlugin.GameData.FuelRaw"));
        Assert.True(properties["DataCorePlugin.GameData.FilteredRpms"].IsHidden);
        Assert.True(properties["DataCorePlugin.GameData.BestLapOpponent.Name"].IsHidden);
        // Gas is an alias of Throttle: both names share one value provider.
        Assert.Same(properties["DataCorePlugin.GameData.Throttle"].ValueProvider, properties["DataCorePlugin.GameData.Gas"].ValueProvider);
        Assert.Equal(SupportStatus.Computed, properties["DataCorePlugin.GameData.BrakesTemperatureAvg"].SupportStatus);
        Assert.Equal(SupportStatus.NotSupportedInGame, properties["DataCorePlugin.GameData.ABSActive"].SupportStatus);
        Assert.Equal(SupportStatus.Supported, properties["DataCorePlugin.GameData.SpeedKmh"].SupportStatus);
    }

    [Fact]
    public void CatalogueKeepsTheReadersInTheBuildWithTheirInstallManagersAndForwards()
    {
        var gtr2 = Configuration.Games.Single(i => i.Code == "GTR2");
        // GTR2 lists its two readers in this order.
        Assert.Equal(new[] { typeof(SIMBINGTR2Manager), typeof(SIMBINGTR2ManagerLegacy) }, gtr2.Readers.Select(i => i.Type));
        Assert.IsType<BMWM3InstallManager>(Configuration.Games.Single(i => i.Code == "BMWM3Challenge").CurrentReader.GetInstallManager());
        var reader = Configuration.Games.Single(i => i.Code == "Trackmania").CurrentReader;
        // Trackmania has no install manager, so nothing configures the game.
        Assert.Null(reader.GetInstallManager());
        reader.CurrentUdpForwardPort = "20777; 127.0.0.1:20778, nothing";
        Assert.Equal("127.0.0.1:20777, 127.0.0.1:20778", reader.GetUdpForwardString(reader.GetUdpForwards()));
    }
}
