/*
 * Tests each game reader end to end by switching the plugin manager to a game with GameSwitch.To
 * and feeding it input the way that game sends it. Inputs are UDP datagrams built from marshalled
 * structs, FlatBuffers frames or BinaryFormatter output, JSON posted to a fixed HTTP listener, a
 * local HTTP server the reader polls, or a message placed straight into a pipe reader. Each test
 * then polls DataCorePlugin properties until they reach the expected values, because readers
 * publish from their own threads. Every test stops the game in a finally block so the next switch
 * starts clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CSGSI.Nodes;
using GameReaderCommon;
using Google.FlatBuffers;
using GSIReader.FarmingSimulator;
using GSIReader.Fernbus;
using GSIReader.ForzaMotorsport7;
using GSIReader.Furidashi;
using GSIReader.MotoGP18;
using GSIReader.MySummerCar;
using KartKraft;
using SimHub.Plugins;
using Xunit;

public class GSIReaderTests
{
    /// <summary>
    /// Sends the JSON as an HTTP POST body to the root path; setting Proxy to null makes WebClient
    /// connect directly to localhost without a proxy.
    /// </summary>
    static void Post(int port, string json)
    {
        using (var client = new WebClient { Proxy = null })
            client.UploadString($"http://localhost:{port}/", json);
    }

    /// <summary>
    /// Equals compares boxed values, so the expected value needs the exact type the property holds:
    /// 420d matches a double, but 420 as an int never would. Waits up to 10 s.
    /// </summary>
    static bool Until(PluginManager plugins, string property, object value) => SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin." + property), value), 10000);

    /// <summary>
    /// Only a double property can match, within 0.001 of the expected value.
    /// </summary>
    static bool Near(PluginManager plugins, string property, double value) => SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin." + property) is double d && Math.Abs(d - value) < 1e-3, 10000);

    /// <summary>
    /// Produces the struct's marshalled layout, sized by Marshal.SizeOf rather than the managed
    /// size, which is the byte image the readers parse.
    /// </summary>
    static byte[] Bytes<T>(T packet) where T : struct
    {
        var bytes = new byte[Marshal.SizeOf(typeof(T))];
        // StructureToPtr needs a fixed address, so the buffer is pinned until the copy is done.
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        Marshal.StructureToPtr(packet, handle.AddrOfPinnedObject(), false);
        handle.Free();
        return bytes;
    }

    /// <summary>
    /// Switches to the game with its reader on a free loopback port, sends the datagram there and
    /// runs the checks; a game with a fixed port (port 0 here) gets the datagram on that port.
    /// </summary>
    static void WithDatagram(string code, byte[] datagram, Action<PluginManager> check, int fixedPort = 0)
    {
        // For a game with its own listening port, the datagram goes to that port and the reader is
        // given 0 as its UDP port.
        var port = fixedPort == 0 ? Loopback.FreePort() : fixedPort;
        var plugins = GameSwitch.To(code, udpPort: fixedPort == 0 ? port : 0);
        try
        {
            Loopback.Send(port, datagram);
            check(plugins);
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void ForzaPacketGivesDashAndMotion()
    {
        // Expected conversions: speed 50 m/s reads as 180 km/h, a tyre at 212 °F reads as 100 °C,
        // pitch π/18 rad (10°) reads as −10°, and gear 11 reads as N.
        var packet = new FH4Packet
        {
            Common = new ForzaPacket { IsRaceOn = 1, CurrentEngineRpm = 6500, Pitch = (float)(Math.PI / 18), WheelRotationSpeedFrontLeft = (float)(20 * Math.PI) },
            Dash = new Dash { Speed = 50, Gear = 11, Torque = 420, TireTempFrontLeft = 212 }
        };
        WithDatagram("FH4", Bytes(packet), plugins =>
        {
            Assert.True(Near(plugins, "GameData.SpeedKmh", 180));
            Assert.True(Until(plugins, "GameData.Gear", "N"));
            Assert.True(Until(plugins, "GameData.EngineTorque", 420d));
            Assert.True(Near(plugins, "GameData.TyreTemperatureFrontLeft", 100));
            Assert.True(Near(plugins, "GameData.OrientationPitch", -10));
            // 20π rad/s is 10 turns a second.
            Assert.True(SpinWait.SpinUntil(() => plugins.GameManager.GameData.NewData?.FeedbackData?.FrontLeftWheelRPS is double rps && Math.Abs(rps - 10) < 1e-3, 5000));
            // Forza supplies the torque channel its base marks NotAvailable.
            Assert.Equal(SupportStatus.Supported, plugins.GeneratedProperties["DataCorePlugin.GameData.EngineTorque"].SupportStatus);
            // A channel the packet does not carry is still listed, with the status
            // NotSupportedInGame.
            Assert.Equal(SupportStatus.NotSupportedInGame, plugins.GeneratedProperties["DataCorePlugin.GameData.OilPressure"].SupportStatus);
        });
    }

    [Fact]
    public void FuridashiPacketGivesSpeedAndGear()
    {
        // Speed is expected unchanged as km/h, and gear −1 maps to R.
        var packet = new FuridashiPacket_GameData_B { speed = 80, RPM = 3000, gear = -1 };
        WithDatagram("Furidashi", Bytes(packet), plugins =>
        {
            Assert.True(Until(plugins, "GameData.SpeedKmh", 80d));
            Assert.True(Until(plugins, "GameData.Gear", "R"));
            Assert.True(Until(plugins, "GameData.Rpms", 3000d));
        });
    }

    /// <summary>
    /// A frame as the game builds it: wheels (front left, front right, rear left, rear right),
    /// motion and dash tables under the root frame; a frame may leave the motion table out.
    /// </summary>
    static byte[] KartKraftFrame(float speed = 10, bool withMotion = true)
    {
        // FlatBuffers are built back to front, so every table or vector must be finished before
        // the table that points to it. That gives the order wheels, wheel vector, motion, dash,
        // root.
        var b = new FlatBufferBuilder(256);
        var wheels = new[] { Surface.Asphalt, Surface.Asphalt, Surface.Kerb, Surface.Grass }.Select(surface =>
        {
            b.StartTable(2);
            b.AddByte(0, (byte)surface, 0);
            return b.EndTable();
        }).ToArray();
        // Offsets are prepended, so adding them from last to first leaves wheels[0] (front left)
        // first in the vector.
        b.StartVector(4, wheels.Length, 4);
        for (int i = wheels.Length - 1; i >= 0; i--)
            b.AddOffset(wheels[i]);
        var wheelsVector = b.EndVector().Value;
        // The motion table reserves 17 field slots. Slot 0 carries pitch (2.5 is asserted), and
        // slot 13 carries the wheel vector.
        b.StartTable(17);
        b.AddFloat(0, 2.5f, 0);
        b.AddOffset(13, wheelsVector, 0);
        var motion = b.EndTable();
        // Dash slot 0 is speed in m/s (10 reads as 36 km/h), slot 5 is gear (−1 reads as R), and
        // slot 10 is completed laps. A value equal to the default 0 would be left out of the
        // buffer.
        b.StartTable(11);
        b.AddFloat(0, speed, 0);
        b.AddInt(5, -1, 0);
        b.AddInt(10, 3, 0);
        var dash = b.EndTable();
        b.StartTable(5);
        b.AddFloat(0, 12.5f, 0);
        // Leaving out slot 1 produces a frame without a motion table, which the reader must still
        // accept.
        if (withMotion)
            b.AddOffset(1, motion, 0);
        b.AddOffset(2, dash, 0);
        b.Finish(b.EndTable());
        // The builder fills its buffer from the end, so SizedByteArray returns only the bytes in
        // use.
        return b.SizedByteArray();
    }

    [Fact]
    public void KartKraftFrameGivesDashMotionAndSurfaceRumble()
    {
        // The rear left wheel is on kerb, so its rumble is expected at 1, while the front left
        // wheel on asphalt stays at 0.
        WithDatagram("KartKraft", KartKraftFrame(), plugins =>
        {
            Assert.True(Near(plugins, "GameData.SpeedKmh", 36));
            Assert.True(Until(plugins, "GameData.Gear", "R"));
            Assert.True(Until(plugins, "GameData.CompletedLaps", 3));
            Assert.True(Until(plugins, "GameData.OrientationPitch", 2.5));
            Assert.True(SpinWait.SpinUntil(() => plugins.GameManager.GameData.NewData?.FeedbackData is var f && f?.RearLeftWheelRumble == 1 && f.FrontLeftWheelRumble == 0, 5000));
            // The manager's own UDPPort is used because WithDatagram does not hand the port to the
            // check. Speed 20 m/s reads as 72 km/h even without motion.
            Loopback.Send(((IUDPGame)plugins.GameManager).UDPPort, KartKraftFrame(20, withMotion: false));
            Assert.True(Near(plugins, "GameData.SpeedKmh", 72));
        });
    }

    [Fact]
    public void MotoGP18PacketGivesOrientationRearBrakesAndLaps()
    {
        // Half of 30° is 15°. A unit quaternion with w = cos 15° and one axis part = sin 15° is a
        // 30° turn, and yaw is expected as −30°.
        var half = Math.PI / 12;
        // Speed 50 m/s is expected as 180 km/h. BrakeTempR 300 shows up as the rear left brake
        // temperature, and Mugello is expected to give a track length of 5245.
        var packet = new MotoGP18Packet { Track = "Mugello", Model = "M1", Speed = 50, BrakeTempF = 500, BrakeTempR = 300, CompletedLaps = 4, R1 = (float)Math.Cos(half), R3 = (float)Math.Sin(half) };
        WithDatagram("MotoGP18", Bytes(packet), plugins =>
        {
            Assert.True(Near(plugins, "GameData.SpeedKmh", 180));
            Assert.True(Near(plugins, "GameData.OrientationYaw", -30));
            // Turned 30 degrees about Z: pitch, as at the pole.
            packet.R3 = 0; packet.R4 = (float)Math.Sin(half);
            Loopback.Send(((IUDPGame)plugins.GameManager).UDPPort, Bytes(packet));
            Assert.True(Near(plugins, "GameData.OrientationPitch", -30));
            Assert.True(Until(plugins, "GameData.BrakeTemperatureRearLeft", 300d));
            Assert.True(Until(plugins, "GameData.CompletedLaps", 4));
            Assert.True(Until(plugins, "GameData.TrackLength", 5245d));
            // Laps of 90, 95 and 92 s: the best lap stays 90 s.
            foreach (var lap in new[] { 90f, 95f, 92f })
            {
                // Each lap is sent and waited for before the next one, so the reader sees all
                // three lap times in turn.
                packet.LastLapTime = lap;
                Loopback.Send(((IUDPGame)plugins.GameManager).UDPPort, Bytes(packet));
                Assert.True(Until(plugins, "GameData.LastLapTime", TimeSpan.FromSeconds(lap)));
            }
            Assert.Equal(TimeSpan.FromSeconds(90), plugins.GetPropertyValue("DataCorePlugin.GameData.BestLapTime"));
        });
    }

    [Fact]
    public void MySummerCarPacketFromTheGamesModIsRead()
    {
        using (var stream = new MemoryStream())
        {
            // The mod's DataPacket type is serialized with BinaryFormatter and sent to the game's
            // fixed port 18888.
            new BinaryFormatter().Serialize(stream, new DataPacket { SpeedKMH = 72, RPM = 2500, GUIgear = "3", PlayerName = "Teimo" });
            WithDatagram("MySummerCar", stream.ToArray(), plugins =>
            {
                Assert.True(Until(plugins, "GameData.SpeedKmh", 72d));
                Assert.True(Until(plugins, "GameData.Gear", "3"));
                Assert.True(Until(plugins, "GameRawData.PlayerName", "Teimo"));
            }, 18888);
        }
    }

    [Fact]
    public void TrainSimulatorBridgeJsonIsRead()
    {
        // SpeedometerKMH is 0 and SpeedometerMPH is 50, but 80.4672 km/h (50 × 1.609344) is
        // expected, so the speed is taken from the MPH field.
        var json = "{'LocoEngineName':'Class 66','SpeedometerKMH':0,'SpeedometerMPH':50,'RPM':900,'RPM_max':1000,'FuelLevel':3000,'FuelLevel_max':6000}";
        WithDatagram("TrainSimulator", Encoding.UTF8.GetBytes(json), plugins =>
        {
            Assert.True(Near(plugins, "GameData.SpeedKmh", 80.4672));
            Assert.True(Until(plugins, "GameData.MaxFuel", 6000d));
            Assert.True(Until(plugins, "GameRawData.LocoEngineName", "Class 66"));
        }, 11081);
    }

    [Fact]
    public void CSGOGameStatePostedToTheListenerGivesRoundKillsAmmoAndBomb()
    {
        // No UDP port is given here; the state is posted over HTTP to port 3051.
        var plugins = GameSwitch.To("CSGO");
        var shot = false;
        // The flag latches: once any update reports AmmoShot it stays true.
        plugins.GameManager.DataUpdated += (d, m) => shot |= d.NewData?.FeedbackData?.AmmoShot == true;
        // AMMO is a placeholder replaced with each clip count, so two posts differ only in
        // ammunition. Round kills of 3 are expected as Gear "3".
        const string state = "{'round':{'phase':'live','bomb':'planted'},'player':{'team':'CT','state':{'round_kills':3},'weapons':{"
            + "'weapon_0':{'name':'weapon_knife','type':'Knife','state':'holstered'},'weapon_1':{'name':'weapon_mp9','type':'Submachine Gun','state':'active','ammo_clip':AMMO}}}}";
        try
        {
            Post(3051, state.Replace("AMMO", "25"));
            Assert.True(Until(plugins, "GameData.Gear", "3"));
            Assert.True(Until(plugins, "GameRawData.CurrentWeapon.AmmoClip", 25));
            Assert.True(Until(plugins, "GameRawData.CurrentWeapon.Type", WeaponType.SubmachineGun));
            Assert.True(Until(plugins, "GameRawData.Round.Bomb", BombState.Planted));
            // With the bomb planted, the remaining time is expected above 30 s and at most 40 s.
            Assert.True(SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin.GameRawData.BombRemainingTime") is double left && left > 30 && left <= 40, 5000));
            // A first state with 25 rounds is not a shot; dropping to 24 in the next post is.
            Assert.False(shot);
            Post(3051, state.Replace("AMMO", "24"));
            Assert.True(SpinWait.SpinUntil(() => shot, 5000));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void Dota2StateIsExposedWhilePushesArrive()
    {
        var plugins = GameSwitch.To("Dota2");
        try
        {
            // Before any state is pushed to port 3050, the game reads as not running.
            Assert.Equal(false, plugins.GetPropertyValue("DataCorePlugin.GameRunning"));
            Post(3050, "{'player':{'activity':'playing','team_name':'radiant'},'hero':{'name':'npc_dota_hero_axe'}}");
            Assert.True(Until(plugins, "GameRunning", true));
            Assert.True(Until(plugins, "GameRawData.Player.Activity", Dota2GSI.Nodes.PlayerActivity.Playing));
            Assert.True(Until(plugins, "GameRawData.Player.Team", Dota2GSI.Nodes.PlayerTeam.Radiant));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    /// <summary>
    /// The game's local HTTP interface: one JSON body per path, with its Content-Length.
    /// </summary>
    static TcpListener FernbusApi(Dictionary<string, string> bodies)
    {
        // Port 0 lets the OS choose a free loopback port. The thread is a background thread so it
        // cannot keep the test process alive.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        new Thread(() =>
        {
            try
            {
                // Serves one request per connection and then closes it; Content-Length tells the
                // client where the body ends.
                while (true)
                    using (var client = server.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var request = "";
                        var buffer = new byte[1024];
                        // Reads until the blank line that ends the headers, or until Read returns
                        // 0. Starting read at 1 lets the loop make its first Read.
                        for (int read = 1; read > 0 && !request.Contains("\r\n\r\n"); request += Encoding.ASCII.GetString(buffer, 0, read))
                            read = stream.Read(buffer, 0, buffer.Length);
                        // The request line is "METHOD /path HTTP/1.1", so element 1 is the path.
                        // An unknown path throws, and the catch ends the server thread.
                        var body = Encoding.UTF8.GetBytes(bodies[request.Split(' ')[1]]);
                        var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        return server;
    }

    [Fact]
    public void FernbusPollsTheGamesLocalApi()
    {
        var api = FernbusApi(new Dictionary<string, string>
        {
            ["/Vehicles/Current"] = "{'ActorName':'Setra München','Speed':54.5,'Rpm':1200,'MaxRpm':2500,'Throttle':0.5,'Brake':0.25,'IndicatorState':-1,'IndicatorValue':1,"
                + "'Rotation':{'Pitch':1,'Roll':2,'Yaw':3},'Gearbox':{'CurrentGear':-1,'GearCount':6,'Clutch':0.25}}",
            ["/World"] = "{'LevelName':'Germany'}",
            ["/Player"] = "{'Mode':'Vehicle'}",
            ["/Mission"] = "{'NextStop':{'StopName':'Köln Hbf'}}",
        });
        // The helper's port is set before switching to the game so the reader polls this server.
        FernbusHelper.Port = ((IPEndPoint)api.LocalEndpoint).Port;
        var plugins = GameSwitch.To("Fernbus");
        try
        {
            // Expected mappings: Throttle 0.5 reads as 50 and Clutch 0.25 as 25, IndicatorState −1
            // turns on the left indicator, roll 2 reads as −2, and gear −1 reads as R.
            Assert.True(Until(plugins, "GameData.SpeedKmh", 54.5));
            Assert.True(Until(plugins, "GameData.CarModel", "Setra München"));
            Assert.True(Until(plugins, "GameData.Gear", "R"));
            Assert.True(Until(plugins, "GameData.Throttle", 50d));
            Assert.True(Until(plugins, "GameData.Clutch", 25d));
            Assert.True(Until(plugins, "GameData.TurnIndicatorLeft", 1));
            Assert.True(Until(plugins, "GameData.OrientationRoll", -2d));
            Assert.True(Until(plugins, "GameRawData.Mission.NextStop.StopName", "Köln Hbf"));
        }
        finally
        {
            GameSwitch.Stop(plugins);
            api.Stop();
        }
    }

    /// <summary>
    /// Under Mono the game's message-mode pipe cannot be opened, so the crafted message is handed
    /// to the reader as its pipe loop does: ToObject, then LastData and LastDataReceived.
    /// </summary>
    [Fact]
    public void FarmingSimulatorKeepsEveryKeyOfAMessage()
    {
        const string keysFile = @"PluginsData\FarmingSimulator19\TelemetryKeys.json";
        // Deleting the file first ensures the later reads see a keys file written during this run.
        File.Delete(keysFile);
        var plugins = GameSwitch.To("FarmingSimulator19");
        try
        {
            // The reader sits in a non-public field, so it is fetched by reflection.
            var reader = (FS19PipeReader)typeof(FS19Manager).GetField("datareader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugins.GameManager);
            var packet = reader.ToObject("{\"Speed\":23,\"IsInVehicle\":true,\"Rpm\":1500,\"MaxRpm\":2200,\"SeederFill\":0.5}");
            typeof(PipeReader<Packet>).GetProperty("LastData").SetValue(reader, packet);
            typeof(PipeReader<Packet>).GetProperty("LastDataReceived").SetValue(reader, DateTime.Now);
            Assert.True(Until(plugins, "GameData.SpeedKmh", 23d));
            Assert.True(Until(plugins, "GameData.Gear", "1"));
            Assert.True(Until(plugins, "GameRawData.SeederFill", 0.5));
            var keys = File.ReadAllText(keysFile);
            Assert.Contains("\"SeederFill\"", keys);
            // Money is not in the message, so the file is shown to hold more keys than the
            // message's own.
            Assert.Contains("\"Money\"", keys);
        }
        finally
        {
            GameSwitch.Stop(plugins);
            // The keys file is removed again so later runs start without it.
            File.Delete(keysFile);
        }
    }
}
