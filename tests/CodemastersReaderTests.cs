/*
 * Runs the Codemasters reader on a loopback UDP port and checks the DataCorePlugin properties it
 * publishes. It also checks the install managers that rewrite the games' UDP output settings in
 * XML files. Receive switches to a game through GameSwitch, then resends a float datagram until
 * the reader reports the speed, and GameProperties then polls for the expected values. The
 * install-manager tests subclass the managers so their settings path points at a temporary file
 * that each test creates and deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using CodemastersReader;
using GameReaderCommon;
using SimHub.Plugins;
using Xunit;

/// <summary>
/// Property checks on a running game. The game manager publishes each new snapshot before it fills
/// it, so one read may see it half-filled: wait until every value shows, then assert each.
/// </summary>
internal static class GameProperties
{
    public static void Show(PluginManager plugins, params (string name, object value)[] expected)
    {
        // The result of the wait is ignored: after 10 s the loop below still asserts each value,
        // so a failure names the first property that differs. Equals compares boxed values, so the
        // expected type must match too; 11000d passes where 11000f would not.
        SpinWait.SpinUntil(() => expected.All(e => Equals(plugins.GetPropertyValue("DataCorePlugin." + e.name), e.value)), 10000);
        foreach (var e in expected)
            Assert.Equal(e.value, plugins.GetPropertyValue("DataCorePlugin." + e.name));
    }
}

public class CodemastersReaderTests
{
    /// <summary>
    /// Each test class uses its own replay folder under the temp directory.
    /// </summary>
    static readonly string Replays = Path.Combine(Path.GetTempPath(), "replays-004");

    /// <summary>
    /// Switches to the game on a free port and plays the game: sends the datagram (floats at their
    /// index) until the reader shows the speed.
    /// </summary>
    static PluginManager Receive(string code, int floats, Dictionary<int, float> values)
    {
        // The operating system picks the port; it is free again once FreePort returns, and the
        // reader then binds to it.
        var port = Loopback.FreePort();
        var plugins = GameSwitch.To(code, Replays, port);
        var data = new float[floats];
        foreach (var value in values) data[value.Key] = value.Value;
        var datagram = new byte[floats * 4];
        // Float i goes to bytes 4i to 4i+3 in machine byte order; for example, float 7 fills bytes
        // 28 to 31.
        Buffer.BlockCopy(data, 0, datagram, 0, datagram.Length);
        using (var game = new UdpClient())
            Assert.True(SpinWait.SpinUntil(() => game.Send(datagram, datagram.Length, "127.0.0.1", port) > 0 && Equals(plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"), values[7] * 3.6), 5000));
        return plugins;
    }

    [Fact]
    public void F1TelemetryFromTheExtradata3Datagram()
    {
        // The expected properties show which float feeds each: 37 gives the rpm, 63 the maximum
        // rpm, 33 the gear, 29 at 0.5 gives throttle 50 (a fraction scaled to percent), 39 the
        // position and 45 the fuel.
        var plugins = Receive("F12015", 70, new Dictionary<int, float> { [7] = 50, [29] = 0.5f, [33] = 3, [37] = 11000, [39] = 4, [45] = 20, [63] = 12000, [66] = 3, [69] = 3 });
        try
        {
            GameProperties.Show(plugins, ("GameData.Rpms", 11000d), ("GameData.MaxRpm", 12000d), ("GameData.Gear", "3"), ("GameData.Throttle", 50d), ("GameData.Position", 4), ("GameData.Fuel", 20d), ("GameData.SessionTypeName", "Race"), ("GameData.Flag_Yellow", 1), ("GameData.CarModel", "F1"));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void DirtTelemetryFromTheExtradata1DatagramWithTheEngineRateInTensOfRpm()
    {
        // Float 37 of 700 shows as 7000 rpm while the raw m_engineRate stays 700. Gear -1 becomes
        // "R", brake 1 becomes 100, and lap float 2 shows as CurrentLap 3.
        var plugins = Receive("Dirt3", 38, new Dictionary<int, float> { [7] = 25, [31] = 1, [33] = -1, [36] = 2, [37] = 700 });
        try
        {
            GameProperties.Show(plugins, ("GameData.Rpms", 7000d), ("GameData.Gear", "R"), ("GameData.Brake", 100d), ("GameData.CurrentLap", 3), ("GameRawData.m_engineRate", 700f), ("GamePaused", false));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    /// <summary>
    /// The override sends the install manager to the temporary file instead of the game's settings
    /// location.
    /// </summary>
    class F12013Settings : CodemasterF12013InstallManager
    {
        public string File;
        protected override IEnumerable<string> GetSettingFilePath() { yield return File; }
    }

    class DirtRallySettings : CodeMastersDirtRallyInstallManager
    {
        public string File;
        protected override IEnumerable<string> GetSettingFilePath() { yield return File; }
    }

    [Fact]
    public void GameSetupPointsTheGamesUdpOutputAtTheReaderPort()
    {
        var file = Path.Combine(Path.GetTempPath(), "f12013-" + Guid.NewGuid() + ".xml");
        // The file already enables motion output, but to port 20000, not the reader's port.
        File.WriteAllText(file, "<hardware_settings_config><motion enabled=\"true\" target_ip=\"127.0.0.1\" target_port=\"20000\" frequency=\"1\" mode=\"3\" /></hardware_settings_config>");
        var setup = new F12013Settings { File = file };
        setup.SetUDPPort(20777);
        try
        {
            // A port other than the reader's counts as disabled.
            Assert.Equal(GameInstallStatus.DisabledForGame, setup.GetInstallStatus());
            Assert.True(setup.ConfigureGame());
            Assert.Contains("target_port=\"20777\"", File.ReadAllText(file));
            Assert.Equal(GameInstallStatus.ReadyForGame, setup.GetInstallStatus());
            // Changing the reader's port alone, without touching the file, makes the status
            // disabled again.
            setup.SetUDPPort(20778);
            Assert.Equal(GameInstallStatus.DisabledForGame, setup.GetInstallStatus());
        }
        finally
        {
            File.Delete(file);
        }
        // Once the file is gone, the game counts as not installed.
        Assert.Equal(GameInstallStatus.NotInstalled, setup.GetInstallStatus());
    }

    [Fact]
    public void GameSetupAddsTheMissingOutputNodeForAGameTheCatalogueJoinsToASharedReader()
    {
        // DirtRally shares the CodemastersManager type but keeps its own install manager.
        var game = Configuration.Games.Single(i => i.Code == "DirtRally").CurrentReader;
        Assert.Equal(typeof(CodemastersManager), game.Type);
        Assert.IsType<CodeMastersDirtRallyInstallManager>(game.GetInstallManager());
        var file = Path.Combine(Path.GetTempPath(), "dirtrally-" + Guid.NewGuid() + ".xml");
        // The file has only the root element, so ConfigureGame must create the motion_platform/udp
        // node.
        File.WriteAllText(file, "<hardware_settings_config />");
        var setup = new DirtRallySettings { File = file };
        setup.SetUDPPort(20779);
        try
        {
            Assert.True(setup.ConfigureGame());
            // The node must have enabled true, extradata 3 and the port; if any is missing, the
            // query gives null and the assertion fails.
            Assert.Equal("20779", new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectSingleNode("/hardware_settings_config/motion_platform/udp[@enabled='true' and @extradata='3']/@port")?.Value);
            Assert.Equal(GameInstallStatus.ReadyForGame, setup.GetInstallStatus());
        }
        finally
        {
            File.Delete(file);
        }
    }
}
