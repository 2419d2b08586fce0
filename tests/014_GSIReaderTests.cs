using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CSGSI.Nodes;
using GSIReader.FarmingSimulator;
using GSIReader.Fernbus;
using SimHub.Plugins;
using Xunit;

public class GSIReaderTests
{
    static void Post(int port, string json)
    {
        using (var client = new WebClient { Proxy = null })
            client.UploadString($"http://localhost:{port}/", json);
    }

    static bool Until(PluginManager plugins, string property, object value) => SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin." + property), value), 10000);

    [Fact]
    public void CSGOGameStatePostedToTheListenerGivesRoundKillsAmmoAndBomb()
    {
        var plugins = GameSwitch.To("CSGO");
        var shot = false;
        plugins.GameManager.DataUpdated += (d, m) => shot |= d.NewData?.FeedbackData?.AmmoShot == true;
        const string state = "{'round':{'phase':'live','bomb':'planted'},'player':{'team':'CT','state':{'round_kills':3},'weapons':{"
            + "'weapon_0':{'name':'weapon_knife','type':'Knife','state':'holstered'},'weapon_1':{'name':'weapon_mp9','type':'Submachine Gun','state':'active','ammo_clip':AMMO}}}}";
        try
        {
            Post(3051, state.Replace("AMMO", "25"));
            Assert.True(Until(plugins, "GameData.Gear", "3"));
            Assert.True(Until(plugins, "GameRawData.CurrentWeapon.AmmoClip", 25));
            Assert.True(Until(plugins, "GameRawData.CurrentWeapon.Type", WeaponType.SubmachineGun));
            Assert.True(Until(plugins, "GameRawData.Round.Bomb", BombState.Planted));
            Assert.True(SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin.GameRawData.BombRemainingTime") is double left && left > 30 && left <= 40, 5000));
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
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                    using (var client = server.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var request = "";
                        var buffer = new byte[1024];
                        for (int read = 1; read > 0 && !request.Contains("\r\n\r\n"); request += Encoding.ASCII.GetString(buffer, 0, read))
                            read = stream.Read(buffer, 0, buffer.Length);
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
        FernbusHelper.Port = ((IPEndPoint)api.LocalEndpoint).Port;
        var plugins = GameSwitch.To("Fernbus");
        try
        {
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
        File.Delete(keysFile);
        var plugins = GameSwitch.To("FarmingSimulator19");
        try
        {
            var reader = (FS19PipeReader)typeof(FS19Manager).GetField("datareader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugins.GameManager);
            var packet = reader.ToObject("{\"Speed\":23,\"IsInVehicle\":true,\"Rpm\":1500,\"MaxRpm\":2200,\"SeederFill\":0.5}");
            typeof(PipeReader<Packet>).GetProperty("LastData").SetValue(reader, packet);
            typeof(PipeReader<Packet>).GetProperty("LastDataReceived").SetValue(reader, DateTime.Now);
            Assert.True(Until(plugins, "GameData.SpeedKmh", 23d));
            Assert.True(Until(plugins, "GameData.Gear", "1"));
            Assert.True(Until(plugins, "GameRawData.SeederFill", 0.5));
            var keys = File.ReadAllText(keysFile);
            Assert.Contains("\"SeederFill\"", keys);
            Assert.Contains("\"Money\"", keys);
        }
        finally
        {
            GameSwitch.Stop(plugins);
            File.Delete(keysFile);
        }
    }
}
