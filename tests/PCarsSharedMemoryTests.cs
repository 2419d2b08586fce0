/*
 * Tests the Project CARS readers with a shared memory image written to a named map through
 * GameMaps and with UDP packets sent on loopback. Both shared memory tests publish the map before
 * switching to the game. The last test selects the UDP reader and checks that packets are both
 * read and forwarded to a second local socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GameReaderCommon;
using PCarsSharedMemory.Models;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2UDP.Structs;
using SimHub.Plugins;
using Xunit;
using Udp1 = ProjectCarsListener.Packets;

public class PCarsSharedMemoryTests
{
    /// <summary>
    /// The replay folder handed to GameSwitch.To by every test in this class.
    /// </summary>
    static readonly string Replays = Path.Combine(Path.GetTempPath(), "replays-011");

    /// <summary>
    /// Marshals the struct to its unmanaged layout, which is the packet and map layout the readers
    /// parse.
    /// </summary>
    static byte[] Bytes<T>(T value)
    {
        var bytes = new byte[Marshal.SizeOf(typeof(T))];
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
        handle.Free();
        return bytes;
    }

    /// <summary>
    /// Pads the name to 64 characters with NULs. An ASCII name becomes exactly 64 bytes for the
    /// fixed name fields, but a multibyte character would make it longer.
    /// </summary>
    static byte[] Name(string name) => Encoding.UTF8.GetBytes(name.PadRight(64, '\0'));

    static object Get(PluginManager plugins, string name) => plugins.GetPropertyValue("DataCorePlugin.GameData." + name);

    [Fact]
    public void PCarsSharedMemoryWithTheUdpSideChannel()
    {
        // Speed 50 m/s is expected as 180 km/h, and mGameState is set to 2 in every test here.
        var s = GameMaps.Sample<PCarsAPIStruct>();
        s.mGameState = 2; s.mSpeed = 50; s.mGear = 3; s.mNumParticipants = 1; s.mTrackLength = 1000;
        s.mParticipantData[0] = new PCarsSharedMemory.Models.pCarsAPIParticipantStruct { mIsActive = true, mName = "Player", mRacePosition = 2, mCurrentLap = 3, mWorldPosition = new float[3] };
        GameMaps.Write("$pcars$", s);
        var port = Loopback.FreePort();
        var plugins = GameSwitch.To("PCars", Replays, port);
        try
        {
            // The raw data sample carries 64 participant slots.
            Assert.Equal(64, ((PCarsAPIStruct)plugins.GameManager.GetRawDataSample()).mParticipantData.Length);
            var telemetry = GameMaps.Sample<Udp1.sTelemetryData>();
            // A rim temperature of 353.15 K is expected as 80 °C on the inner front left tyre, and
            // air pressure 180 as 26.1 (kPa to psi).
            telemetry.sTyreRimTemp[0] = 353.15f; telemetry.sAirPressure[0] = 180;
            var names = GameMaps.Sample<Udp1.sParticipantInfoStrings>();
            // Packet type 1 marks the participant strings packet. Its name "Player" matches the
            // shared memory participant, so the fastest lap of 95.5 s becomes that opponent's best
            // lap.
            names.sPacketType = 1; names.sName[0].sValue = Name("Player"); names.sFastestLapTime[0] = 95.5f;
            // Packets that come before the game runs are dropped.
            Assert.True(SpinWait.SpinUntil(() => Equals(Get(plugins, "Gear"), "3"), 5000));
            Loopback.Send(port, Bytes(telemetry), Bytes(names));
            Assert.True(SpinWait.SpinUntil(() => Get(plugins, "Opponents") is List<Opponent> o && o.Count == 1 && o[0].BestLapTime > TimeSpan.Zero, 5000));
            Assert.Equal(180, (double)Get(plugins, "SpeedKmh"), 2);
            Assert.Equal("3", Get(plugins, "Gear"));
            Assert.Equal(2, Get(plugins, "Position"));
            Assert.Equal(80, (double)Get(plugins, "TyreTemperatureFrontLeftInner"), 2);
            Assert.Equal(26.1, (double)Get(plugins, "TyrePressureFrontLeft"), 1);
            Assert.Equal(TimeSpan.FromSeconds(95.5), ((List<Opponent>)Get(plugins, "Opponents"))[0].BestLapTime);
            // No car viewed: the frame is still read.
            s.mViewedParticipantIndex = -1; s.mSpeed = 20;
            GameMaps.Write("$pcars$", s);
            Assert.True(SpinWait.SpinUntil(() => Get(plugins, "SpeedKmh") is double v && Math.Abs(v - 72) < 0.01, 5000));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void PCars2SharedMemory()
    {
        var s = GameMaps.Sample<PCars2APIStruct>();
        // Gear −1 is expected as R, speed 50 m/s as 180 km/h, and race position 4 from participant
        // 0.
        s.mGameState = 2; s.mSpeed = 50; s.mGear = -1; s.mRPM = 4000; s.mNumParticipants = 1; s.mTrackLength = 1000; s.mCarName = "Coupe";
        s.mParticipantData[0] = new PCarsSharedMemory.PC2.Models.pCarsAPIParticipantStruct { mIsActive = true, mName = Name("Player"), mRacePosition = 4, mCurrentLap = 2, mWorldPosition = new float[3] };
        s.mCarNames[0].value = "Coupe"; s.mCarClassNames[0].value = "GT";
        GameMaps.Write("$pcars2$", s);
        var plugins = GameSwitch.To("PCars2", Replays);
        try
        {
            // CarClass comes from mCarClassNames and is the value waited for before the other
            // checks.
            Assert.True(SpinWait.SpinUntil(() => Equals(Get(plugins, "CarClass"), "GT"), 5000));
            Assert.Equal(180, (double)Get(plugins, "SpeedKmh"), 2);
            Assert.Equal("R", Get(plugins, "Gear"));
            Assert.Equal(4000d, Get(plugins, "Rpms"));
            Assert.Equal(4, Get(plugins, "Position"));
            Assert.Equal("Coupe", Get(plugins, "CarModel"));
            Assert.Equal(("Player", "Coupe"), (Get(plugins, "PlayerName"), ((List<Opponent>)Get(plugins, "Opponents"))[0].CarName));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void PCars2UdpPacketsAreReadAndForwarded()
    {
        // The game's reader selection is shared configuration. It is switched to UDP only for
        // GameSwitch.To and restored right after, so other tests get shared memory again.
        var game = Configuration.Games.Single(i => i.Code == "PCars2");
        var sharedMemory = game.CurrentReader;
        using (var forwarded = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            game.CurrentReader = game.Readers.Single(i => i.SubCode == "UDP");
            // Packets received by the reader are forwarded to this socket's port.
            game.CurrentReader.CurrentUdpForwardPort = ((IPEndPoint)forwarded.Client.LocalEndPoint).Port.ToString();
            var port = Loopback.FreePort();
            var plugins = GameSwitch.To("PCars2", Replays, port);
            game.CurrentReader = sharedMemory;
            try
            {
                var telemetry = GameMaps.Sample<sTelemetryData>();
                // sBrake 255 is expected as 100%. Tyre wear 51 is 20% of 255 and is expected as
                // 80, which is 100 minus that share.
                telemetry.sSpeed = 50; telemetry.SelectedGear = 4; telemetry.sBrake = 255; telemetry.sTyreWear[0] = 51;
                var race = GameMaps.Sample<sRaceData>();
                // mPacketType tells the packet kinds apart: 1 race, 2 participants, 3 timings, 4
                // game state, 8 vehicle names.
                race.sBase.mPacketType = 1; race.sTrackLength = 1000; race.sTrackLocation = Name("Ring");
                var participants = GameMaps.Sample<sParticipantsData>();
                participants.sBase.mPacketType = 2; participants.sName[0].sValue = Name("Player");
                var timings = GameMaps.Sample<sTimingsData>();
                // The low bits carry position 3 with the top bit set as well, and the position is
                // expected as 3.
                timings.sBase.mPacketType = 3; timings.sNumParticipants = 1; timings.sParticipants[0].sRacePosition = 0x80 | 3;
                var state = new sGameStateData { sBase = { mPacketType = 4 }, mGameState = 2 };
                var vehicles = GameMaps.Sample<sParticipantVehicleNamesData>();
                // "A:Coupe" is expected as car model "Coupe".
                vehicles.sBase.mPacketType = 8; vehicles.sVehicles[0].sName = Name("A:Coupe");
                // Giving participant and vehicle slot i the same index i links each name to its
                // vehicle.
                for (ushort i = 0; i < 16; i++)
                    participants.sIndex[i] = vehicles.sVehicles[i].sIndex = i;
                var packets = new[] { Bytes(telemetry), Bytes(race), Bytes(participants), Bytes(timings), Bytes(state), Bytes(vehicles) };
                Loopback.Send(port, packets);

                Assert.True(SpinWait.SpinUntil(() => Get(plugins, "Opponents") is List<Opponent> o && o.Count == 1, 5000));
                Assert.Equal(180, (double)Get(plugins, "SpeedKmh"), 2);
                Assert.Equal("4", Get(plugins, "Gear"));
                Assert.Equal(3, Get(plugins, "Position"));
                Assert.Equal(100d, Get(plugins, "Brake"));
                Assert.Equal(80d, Get(plugins, "TyreWearFrontLeft"));
                Assert.Equal(("Ring", "Coupe"), (Get(plugins, "TrackName"), Get(plugins, "CarModel")));
                forwarded.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The ReceiveTimeout of 5 s makes Receive throw rather than hang if nothing is
                // forwarded. The datagram must be one of the six sent.
                Assert.Contains(forwarded.Receive(ref from), packets);
                // No car viewed: the frame is still read.
                telemetry.sViewedParticipantIndex = -1; telemetry.sSpeed = 20;
                Loopback.Send(port, Bytes(telemetry));
                Assert.True(SpinWait.SpinUntil(() => Get(plugins, "SpeedKmh") is double v && Math.Abs(v - 72) < 0.01, 5000));
            }
            finally
            {
                GameSwitch.Stop(plugins);
            }
        }
    }
}
