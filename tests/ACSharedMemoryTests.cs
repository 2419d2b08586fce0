/*
 * Tests the AC and ACC readers end to end: each test writes the game's shared-memory pages with
 * GameMaps, sets up a game folder under Temp, starts the reader with GameSwitch.To and reads
 * results back through DataCorePlugin properties, polling with Expect until an update has filled
 * them. The ACC test also runs AccBroadcastPeer on a loopback UDP port, which feeds the
 * broadcasting client its registration answer, entry list, track data and car updates. The order
 * matters: AcRunsFrom and the pages come before GameSwitch.To, and GameSwitch.Stop runs in finally
 * so the next test in the collection starts without a running reader. The last test checks the
 * install managers against a documents settings file that it removes and then restores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ACSharedMemory;
using ACSharedMemory.MMFModels;
using GameReaderCommon;
using SimHub.Plugins;
using Xunit;
using Acc = ACSharedMemory.ACC.MMFModels;

/// <summary>
/// Plays the ACC broadcasting side on a loopback port, as the game does: answers the registration,
/// the entry-list and track requests, and sends a race session update and two car updates every
/// 20 ms once registered.
/// </summary>
internal sealed class AccBroadcastPeer : IDisposable
{
    /// <summary>
    /// Bound to port 0 on loopback, so the system picks a free port; Port reads it back and the
    /// test hands it to the reader as udpPort.
    /// </summary>
    readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    volatile bool stopped;

    public AccBroadcastPeer()
    {
        // Receive throws after 20 ms with no request, so the Run loop also sends its updates at
        // about that rate while nothing is being asked.
        udp.Client.ReceiveTimeout = 20;
        new Thread(Run) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

    public void Dispose()
    {
        // stopped is set before Close, so when Receive fails on the closed socket the loop ends
        // instead of starting over.
        stopped = true;
        udp.Close();
    }

    void Run()
    {
        // Stays null until the first request of any type arrives, and nothing is sent before then;
        // after that, answers go to whoever sent last.
        IPEndPoint client = null;
        while (!stopped)
        {
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var request = udp.Receive(ref from);
                client = from;
                // Registration answer in the order the handler reads it: connection id 7, success
                // 1, read-only 0 and an empty error. On success the handler keeps id 7 and asks
                // for the entry list and the track data.
                if (request[0] == 1)
                    Send(client, 1, w => { w.Write(7); w.Write((byte)1); w.Write((byte)0); Text(w, ""); });
                if (request[0] == 10)
                {
                    // List of two cars, indexes 5 and 8, followed by one entry message per car.
                    // The handler clears its entries when the list arrives, so car details are
                    // only kept if they come after the list.
                    Send(client, 4, w => { w.Write(7); w.Write((ushort)2); w.Write((ushort)5); w.Write((ushort)8); });
                    Entry(client, 5, 11, "Ada", "Lead");
                    Entry(client, 8, 22, "Bo", "Back");
                }
                // Track answer: connection id, name "monza", track id 21 and length 5793, which
                // the test expects as GameData.TrackLength.
                if (request[0] == 11)
                    Send(client, 5, w => { w.Write(7); Text(w, "monza"); w.Write(21); w.Write(5793); });
            }
            catch (Exception) { } // nothing asked within 20 ms
            if (client == null || stopped)
                continue;
            Send(client, 2, w =>
            {
                // Session index (4 bytes), type 10 (Race), phase 5, then session time 60000 and
                // end time 1260000, from which the handler computes RemainingTime as 1260000 -
                // 60000 = 1200000 ms (20 min). The last value here is the focused car.
                w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)10); w.Write((byte)5); w.Write(60000f); w.Write(1260000f); w.Write(5);
                // Camera set, camera and HUD page are empty; replay flag 0 means no replay times
                // follow; then time of day, ambient 22 and track 31.
                Text(w, ""); Text(w, ""); Text(w, ""); w.Write((byte)0); w.Write(50000f); w.Write((byte)22); w.Write((byte)31);
            });
            // Car 5 is on lap 4 at spline 0.1 and car 8 on lap 3 at spline 0.9, with game
            // positions 2 and 1. The test expects car 5 first, as it is ahead on laps plus spline
            // (4.1 against 3.9).
            Car(client, 5, 4, 0.1f, 2);
            Car(client, 8, 3, 0.9f, 1);
        }
    }

    /// <summary>
    /// Entry layout: car index, model, team, race number, then 4 bytes (cup category, current
    /// driver, nationality) that the handler skips. After that come one driver with first, last and
    /// short name (the first two letters, so first needs at least two characters) and 3 skipped
    /// bytes.
    /// </summary>
    void Entry(IPEndPoint client, ushort car, int number, string first, string last) => Send(client, 6, w =>
    {
        w.Write(car); w.Write((byte)1); Text(w, "Team"); w.Write(number); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)0);
        w.Write((byte)1); Text(w, first); Text(w, last); Text(w, first.Substring(0, 2)); w.Write((byte)0); w.Write((ushort)0);
    });

    void Car(IPEndPoint client, ushort car, ushort laps, float spline, ushort position) => Send(client, 3, w =>
    {
        // Driver index 0 is below the entry's driver count of 1, so the handler passes these
        // updates on. Driver count, gear and the three floats make up the 14 bytes it skips;
        // location 1 is Track.
        w.Write(car); w.Write((ushort)0); w.Write((byte)1); w.Write((byte)5); w.Write(0f); w.Write(0f); w.Write(0f);
        // Position is written three times: the handler reads the first as Position and skips the
        // other two as cup and track position. The trailing int is the delta.
        w.Write((byte)1); w.Write((ushort)180); w.Write(position); w.Write(position); w.Write(position); w.Write(spline); w.Write(laps); w.Write(0);
        // The handler reads the first two laps as best (109500, expected as BestLapTime) and last
        // (110250).
        Lap(w, 109500); Lap(w, 110250); Lap(w, int.MaxValue);
    });

    static void Lap(BinaryWriter w, int time)
    {
        // Time, then car and driver index, a split count of 0 so no splits follow, and four flag
        // bytes written as one int.
        w.Write(time); w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)0); w.Write(0);
    }

    static void Text(BinaryWriter w, string text)
    {
        // Length prefix in UTF-8 bytes, not characters, matching the handler's ReadString.
        w.Write((ushort)Encoding.UTF8.GetByteCount(text));
        w.Write(Encoding.UTF8.GetBytes(text));
    }

    void Send(IPEndPoint client, byte type, Action<BinaryWriter> body)
    {
        var stream = new MemoryStream();
        // The type byte comes first, as Process switches on it. ToArray is read after the writer
        // is disposed, which flushes it into the stream.
        using (var w = new BinaryWriter(stream))
        {
            w.Write(type);
            body(w);
        }
        var message = stream.ToArray();
        udp.Send(message, message.Length, client);
    }
}

/// <summary>
/// The AC and ACC readers share the game's map names, so their tests run one after the other.
/// </summary>
[Collection("acpmf")]
public class ACSharedMemoryTests
{
    /// <summary>
    /// Shared root for every test's game folders, the ACC process copy and the setup folder.
    /// </summary>
    static readonly string Temp = Path.Combine(Path.GetTempPath(), "ac-001");

    /// <summary>
    /// A game folder with a car and a track with two layouts, in the game's content layout.
    /// </summary>
    static string GameFolder(string car)
    {
        // Layout "gp" is found in ui/gp under the track, beside the default ui_track.json.
        var folder = Path.Combine(Temp, car);
        Put(Path.Combine(folder, "content", "cars", car, "ui", "ui_car.json"), "{ \"name\": \"Test Car\" }");
        Put(Path.Combine(folder, "content", "tracks", "test_track", "ui", "ui_track.json"), "{ \"name\": \"Test Track\" }");
        Put(Path.Combine(folder, "content", "tracks", "test_track", "ui", "gp", "ui_track.json"), "{ \"name\": \"Test Track GP\" }");
        return folder;
    }

    static void Put(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// The running game and its folder, as ACHelper finds them on Windows (through WMI, which Mono
    /// does not have).
    /// </summary>
    static void AcRunsFrom(string folder)
    {
        // lastprocess and the private static lastpath are set directly so ACHelper takes the
        // current test process as the game, running from folder. This has to happen before
        // GameSwitch.To.
        ACHelper.lastprocess = Process.GetCurrentProcess();
        typeof(ACHelper).GetField("lastpath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder);
    }

    static void AcPages(string car, string layout = "", float tc = 0, float abs = 0, AC_STATUS status = AC_STATUS.AC_LIVE, float speed = 123.5f)
    {
        var physics = GameMaps.Sample<Physics>();
        // Gear 4 here is expected as "3" in GameData.Gear.
        physics.SpeedKmh = speed; physics.Gear = 4; physics.Rpms = 7200; physics.Fuel = 42.5f; physics.TC = tc; physics.Abs = abs;
        GameMaps.Write(@"Local\acpmf_physics", physics);
        var graphics = GameMaps.Sample<Graphics>();
        graphics.Status = status; graphics.Session = AC_SESSION_TYPE.AC_RACE; graphics.Position = 2; graphics.iLastTime = 95500; graphics.iBestTime = 94250;
        GameMaps.Write(@"Local\acpmf_graphics", graphics);
        GameMaps.Write(@"Local\acpmf_static", new StaticInfo { CarModel = car, Track = "test_track", TrackConfiguration = layout, PlayerName = "Me", MaxRpm = 8000, MaxFuel = 60 });
    }

    static object Value(PluginManager plugins, string name) => plugins.GetPropertyValue("DataCorePlugin." + name);

    /// <summary>
    /// Waits for the value, as a property can be read while an update is still filling it.
    /// </summary>
    static void Expect(PluginManager plugins, string name, object expected)
    {
        // The timeout result is ignored; the Assert that follows reports the mismatch if the value
        // never arrived within 10 s.
        SpinWait.SpinUntil(() => Equals(Value(plugins, name), expected), 10000);
        Assert.Equal(expected, Value(plugins, name));
    }

    [Fact]
    public void AcTelemetryCarAndTrackFromTheGamePages()
    {
        AcRunsFrom(GameFolder("test_car"));
        // A replay before any live frame: no car is loaded yet, the model comes from the static page.
        AcPages("test_car", status: AC_STATUS.AC_REPLAY, speed: 88.5f);
        var plugins = GameSwitch.To("AssettoCorsa");
        try
        {
            Expect(plugins, "GameData.SpeedKmh", 88.5d);
            Expect(plugins, "GameData.CarModel", "test_car");

            AcPages("test_car");
            Expect(plugins, "GameData.SpeedKmh", 123.5d);
            // The page's gear 4 is read as "3".
            Expect(plugins, "GameData.Gear", "3");
            Expect(plugins, "GameData.Rpms", 7200d);
            Expect(plugins, "GameData.Fuel", 42.5d);
            Expect(plugins, "GameData.LastLapTime", TimeSpan.FromMilliseconds(95500));
            Expect(plugins, "GameData.BestLapTime", TimeSpan.FromMilliseconds(94250));
            Expect(plugins, "GameData.CarModel", "test_car");
            Expect(plugins, "GameRawData.Car.CarInfo.name", "Test Car");
            Expect(plugins, "GameRawData.Track.TrackInfo.name", "Test Track");

            // A layout change on the same track loads the new layout.
            AcPages("test_car", "gp");
            Expect(plugins, "GameData.TrackConfig", "gp");
            Expect(plugins, "GameRawData.Track.TrackInfo.name", "Test Track GP");
            // A track folder with no ui folder does not stop the track search.
            Directory.CreateDirectory(Path.Combine(Temp, "test_car", "content", "tracks", "no_ui"));
            // The track id is the track folder and the layout joined by a dash.
            Assert.Equal("Test Track GP", plugins.GameManager.GetTrack("test_track-gp").Name);

            // Back in the menu after the session, the car is dropped and the values still follow the pages.
            AcPages("test_car", "gp", status: AC_STATUS.AC_OFF, speed: 99.5f);
            Expect(plugins, "GameData.SpeedKmh", 99.5d);
            Expect(plugins, "GameData.CarModel", "test_car");
        }
        finally
        {
            // Runs even when an Expect fails, so the reader does not keep the shared pages in use
            // for the next test.
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void AcOpponentsFromTheOpponentsPageInRealTimeOrder()
    {
        AcRunsFrom(GameFolder("opponents_car"));
        AcPages("opponents_car");
        var cars = GameMaps.Sample<acsVehicles>();
        cars.numVehicles = 2;
        foreach (var (i, name) in new[] { (0, "Me"), (1, "Rival") })
        {
            cars.vehicle[i].isConnected = 1;
            // Real-time positions are 0 and 1, leaderboard positions 5 and 4. The test expects the
            // rival at position 2 and the player at 1, which is the real-time index plus one
            // rather than the leaderboard value or the graphics page's Position of 2.
            cars.vehicle[i].carRealTimeLeaderboardPosition = i;
            cars.vehicle[i].carLeaderboardPosition = 5 - i;
            // Lap count 6 is expected as CurrentLap 7.
            cars.vehicle[i].lapCount = 6;
            // Names go into fixed byte arrays; the bytes after them stay zero.
            Encoding.UTF8.GetBytes(name).CopyTo(cars.vehicle[i].driverName, 0);
            Encoding.UTF8.GetBytes("ks_" + name).CopyTo(cars.vehicle[i].carModel, 0);
        }
        GameMaps.Write(@"Local\acsVehicleInfo", cars);
        var plugins = GameSwitch.To("AssettoCorsa");
        try
        {
            Assert.True(SpinWait.SpinUntil(() => (Value(plugins, "GameData.Opponents") as List<Opponent>)?.Count == 2, 10000));
            var opponents = (List<Opponent>)Value(plugins, "GameData.Opponents");
            var rival = opponents.Single(i => i.Name == "Rival");
            Assert.Equal((2, "ks_Rival", 7, false), (rival.Position, rival.CarName, rival.CurrentLap, rival.IsPlayer));
            Assert.True(opponents.Single(i => i.Name == "Me").IsPlayer);
            Expect(plugins, "GameData.Position", 1);
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void AcTcAndAbsPresetsFromTheCarsLooseDataFiles()
    {
        var folder = GameFolder("lut_car");
        var data = Path.Combine(folder, "content", "cars", "lut_car", "data");
        // electronics.ini points each system at its LUT file. The counts expected below are the
        // LUT rows, 3 and 2.
        Put(Path.Combine(data, "electronics.ini"), "[TRACTION_CONTROL]\nCURVE=tc.lut\n[ABS_V2]\nCURVE=abs.lut\n");
        Put(Path.Combine(data, "tc.lut"), "0|0.05\n1|0.10\n2|0.15\n");
        Put(Path.Combine(data, "abs.lut"), "0|0.2\n1|0.4\n");
        // data.acd holds only text, yet the presets are expected from the loose files in data.
        Put(Path.Combine(folder, "content", "cars", "lut_car", "data.acd"), "packed");
        AcRunsFrom(folder);
        // TC 0.11 falls on the 0.10 row (key 1) and ABS 0.4 on key 1, and both are expected as
        // level 2.
        AcPages("lut_car", tc: 0.11f, abs: 0.4f);
        var plugins = GameSwitch.To("AssettoCorsa");
        try
        {
            Expect(plugins, "GameData.TCLevel", 2);
            Expect(plugins, "GameData.ABSLevel", 2);
            Expect(plugins, "GameRawData.Extensions.TCPresetCount", 3);
            Expect(plugins, "GameRawData.Extensions.ABSPresetCount", 2);
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void AccTelemetryAndBroadcastOpponents()
    {
        // The game's process: a copy of sleep under the game's name.
        var exe = Path.Combine(Temp, Process.GetCurrentProcess().Id.ToString(), "AC2-Win64-Shipping");
        Directory.CreateDirectory(Path.GetDirectoryName(exe));
        File.Copy("/bin/sleep", exe, true);
        var physics = GameMaps.Sample<Acc.Physics>();
        physics.SpeedKmh = 201.5f; physics.Gear = 5; physics.Rpms = 6900;
        GameMaps.Write(@"Local\acpmf_physics", physics);
        GameMaps.Write(@"Local\acpmf_static", new Acc.StaticInfo { CarModel = "test_gt3", Track = "monza", MaxRpm = 7500 });
        var graphics = GameMaps.Sample<Acc.Graphics>();
        // PlayerCarID 5 makes the peer's car 5 the player, so the leader is expected with IsPlayer
        // true.
        graphics.Status = Acc.AC_STATUS.AC_LIVE; graphics.Session = Acc.AC_SESSION_TYPE.AC_RACE; graphics.PlayerCarID = 5; graphics.CarIDs[0] = 5; graphics.CarIDs[1] = 8;
        var running = true;
        // Rewrites the graphics page every 50 ms with a new PacketId until running is cleared in
        // finally.
        var game = new Thread(() => { while (running) { graphics.PacketId++; GameMaps.Write(@"Local\acpmf_graphics", graphics); Thread.Sleep(50); } });
        game.Start();
        using (var process = Process.Start(exe, "60"))
        using (var peer = new AccBroadcastPeer())
        {
            var plugins = GameSwitch.To("AssettoCorsaCompetizione", udpPort: peer.Port);
            try
            {
                // Waits 15 s, since registration, the entry list and the car updates all have to
                // arrive before opponents appear.
                Assert.True(SpinWait.SpinUntil(() => (Value(plugins, "GameData.Opponents") as List<Opponent>)?.Count == 2, 15000));
                Expect(plugins, "GameData.SpeedKmh", 201.5d);
                // Physics gear 5 is expected as "4".
                Expect(plugins, "GameData.Gear", "4");
                Expect(plugins, "GameData.TrackLength", 5793d);
                var opponents = (List<Opponent>)Value(plugins, "GameData.Opponents");
                var leader = opponents.Single(i => i.Name == "Ada Lead");
                // The name joins first and last name, and CarNumber is race number 11 as text.
                Assert.Equal((1, "11", true, TimeSpan.FromMilliseconds(109500)), (leader.Position, leader.CarNumber, leader.IsPlayer, leader.BestLapTime));
                Assert.Equal(2, opponents.Single(i => i.Name == "Bo Back").Position);
            }
            finally
            {
                // The reader stops first, then the page writer thread is joined and the process
                // killed. The using blocks then close the peer.
                GameSwitch.Stop(plugins);
                running = false;
                game.Join();
                process.Kill();
            }
        }
    }

    /// <summary>
    /// Runs test with the game's settings file in the user's documents removed, and puts it back
    /// as it was afterwards.
    /// </summary>
    static void WithoutDocumentsFile(string game, string file, Action test)
    {
        // Personal is the documents folder. made records that the game's folder did not exist, so
        // the whole folder is deleted afterwards; otherwise the earlier bytes are written back if
        // there were any.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), game);
        var path = Path.Combine(folder, file);
        var made = !Directory.Exists(folder);
        var before = File.Exists(path) ? File.ReadAllBytes(path) : null;
        File.Delete(path);
        try
        {
            test();
        }
        finally
        {
            if (made)
                Directory.Delete(folder, true);
            else if (before != null)
                File.WriteAllBytes(path, before);
        }
    }

    [Fact]
    public void GameSetupInstallsTheAcPluginAndTheAccBroadcastingSettings()
    {
        var folder = Path.Combine(Temp, "setup");
        // Start from an empty install folder, so GetInstallStatus is expected to report
        // NotInstalled.
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        // Relative path under the working directory. The zip holds one app file, which
        // ConfigureGame is expected to unpack into the install folder; finally deletes it.
        const string pak = @"_Addons\GamePlugins\AssettoCorsa\install.pak";
        using (var zip = ZipFile.Open(pak, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("apps/python/telemetry/telemetry.py").Open()))
            writer.Write("# app");
        try
        {
            WithoutDocumentsFile("Assetto Corsa", Path.Combine("cfg", "python.ini"), () =>
            {
                var ac = Configuration.Games.Single(i => i.Code == "AssettoCorsa");
                ac.DetectedInstallPath = folder;
                var setup = ac.CurrentReader.GetInstallManager();
                Assert.Equal(GameInstallStatus.NotInstalled, setup.GetInstallStatus());
                Assert.True(setup.ConfigureGame());
                Assert.Equal(GameInstallStatus.Installed, setup.GetInstallStatus());
                Assert.True(File.Exists(Path.Combine(folder, "apps", "python", "telemetry", "telemetry.py")));
            });
            WithoutDocumentsFile("Assetto Corsa Competizione", Path.Combine("Config", "broadcasting.json"), () =>
            {
                // The Spectator reader's install manager is expected to write broadcasting.json
                // with the listener port and connection password asserted below.
                var setup = Configuration.Games.Single(i => i.Code == "AssettoCorsaCompetizione").Readers.Single(i => i.SubCode == "Spectator").GetInstallManager();
                Assert.Equal(GameInstallStatus.NotInstalled, setup.GetInstallStatus());
                Assert.True(setup.ConfigureGame());
                Assert.Equal(GameInstallStatus.Installed, setup.GetInstallStatus());
                var settings = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa Competizione", "Config", "broadcasting.json")));
                Assert.Equal((9000, "asd"), ((int)settings["updListenerPort"], (string)settings["connectionPassword"]));
            });
        }
        finally
        {
            File.Delete(pak);
        }
    }
}
