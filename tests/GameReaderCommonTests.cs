using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon;
using GameReaderCommon.Replays;
using Trackmania;
using Trackmania.MMF;
using Xunit;

/// <summary>
/// Plays the game's part: named maps made in this process, as the games make them.
/// </summary>
internal static class GameMaps
{
    static readonly Dictionary<string, MemoryMappedFile> maps = new Dictionary<string, MemoryMappedFile>();

    public static void Write<T>(string name, T value)
    {
        var bytes = new byte[Marshal.SizeOf(typeof(T))];
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
        handle.Free();
        lock (maps)
        {
            if (!maps.TryGetValue(name, out var map))
                maps[name] = map = MemoryMappedFile.CreateOrOpen(name, Math.Max(4096, bytes.Length));
            using (var view = map.CreateViewStream())
                view.Write(bytes, 0, bytes.Length);
        }
    }

    public static T Sample<T>() where T : new()
    {
        object sample = new T();
        SharedMemoryHelper.FillSharedMemory(ref sample);
        return (T)sample;
    }

    public static char[] Chars(string text, int size) => text.PadRight(size, '\0').ToCharArray();

    public static STelemetry Trackmania(uint speed, string car = "CarSport", string map = "A01")
    {
        var t = Sample<STelemetry>();
        t.Game.State = EGameState.EState_Running;
        t.Game.GameplayVariant = Chars(car, 64); t.Game.MapName = Chars(map, 256); t.Game.MapId = Chars("Day", 64);
        t.Race.State = ERaceState.ERaceState_Running; t.Race.Time = 44000;
        t.Vehicle.SpeedMeter = speed; t.Vehicle.EngineRpm = 7400; t.Vehicle.InputIsBraking = true; t.Vehicle.InputGasPedal = 0.5f;
        return t;
    }
}

/// <summary>
/// A game manager made and started the way the main window does it, keeping the last snapshot.
/// </summary>
internal sealed class ManagerRun : IDisposable
{
    public readonly IGameManager Manager;
    public volatile StatusDataBase Last;

    public ManagerRun(Type reader, Action<IGameManager> setup = null)
    {
        Manager = (IGameManager)Activator.CreateInstance(reader);
        Manager.SetGameName(reader.Name);
        Manager.UpdateInterval = 20;
        setup?.Invoke(Manager);
        Manager.DataUpdated += (d, m) => Last = d.GameRunning ? d.NewData : null;
        Manager.Start();
    }

    public bool Until(Func<StatusDataBase, bool> condition) => SpinWait.SpinUntil(() => Last is StatusDataBase d && condition(d), 5000);

    public void Dispose() => Manager.Stop();
}

[Collection("ManiaPlanet_Telemetry")]
public class GameReaderCommonTests
{
    [Fact]
    public void GameEventsFireOnTheInputThatRaisesThem()
    {
        var t = GameMaps.Trackmania(100);
        GameMaps.Write("ManiaPlanet_Telemetry", t);
        var events = new ConcurrentQueue<string>();
        using (var run = new ManagerRun(typeof(TrackmaniaManager), m =>
        {
            m.GameStateChanged += (running, _) => events.Enqueue("running " + running);
            m.CarChanged += (car, _) => events.Enqueue("car " + car);
            m.TrackChanged += (track, _) => events.Enqueue("track " + track);
            m.NewLap += (lap, test, _) => events.Enqueue("lap " + lap);
        }))
        {
            Assert.True(SpinWait.SpinUntil(() => events.Contains("track A01-Day"), 5000));
            t.Race.State = ERaceState.ERaceState_Finished;
            t.Race.CheckpointTimes[0] = 20000; t.Race.CheckpointTimes[1] = 45000;
            GameMaps.Write("ManiaPlanet_Telemetry", t);
            Assert.True(run.Until(d => d.CompletedLaps == 1));
            Assert.Equal(TimeSpan.FromSeconds(45), run.Last.LastLapTime);
            t.Game.GameplayVariant = GameMaps.Chars("CarRally", 64);
            GameMaps.Write("ManiaPlanet_Telemetry", t);
            Assert.True(SpinWait.SpinUntil(() => events.Contains("car CarRally"), 5000));
            ((TrackmaniaManager)run.Manager).Exit();
            Assert.True(SpinWait.SpinUntil(() => events.Contains("running False"), 5000));
        }
        Assert.Equal(new[] { "running True", "car CarSport", "track A01-Day", "lap 1", "car CarRally", "running False" }, events);
    }

    [Fact]
    public void RecordThenReplayGivesTheSameValuesWithoutTheGame()
    {
        var folder = Path.Combine(Path.GetTempPath(), "replays-" + Guid.NewGuid());
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(150));
        ReplayEntry replay;
        using (var record = new ManagerRun(typeof(TrackmaniaManager), m => { m.ReplayPath = folder; m.ReplayMode = ReplayModes.Record; }))
        {
            Assert.True(record.Until(d => d.SpeedKmh == 150));
            Thread.Sleep(200);
            record.Dispose();
            replay = Assert.Single(record.Manager.GetReplays());
        }
        Assert.Equal(Path.Combine(folder, nameof(TrackmaniaManager)), Path.GetDirectoryName(replay.Path));
        Assert.Equal("CarSport", replay.Metadata.CarModel);

        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(5));
        var other = false;
        using (var play = new ManagerRun(typeof(TrackmaniaManager), m =>
        {
            m.ReplayPath = folder; m.RequestedReplay = replay.Path; m.ReplayMode = ReplayModes.Playback;
            m.DataUpdated += (d, _) => other |= d.GameRunning && d.NewData.SpeedKmh != 150;
        }))
        {
            Assert.True(play.Until(d => d.SpeedKmh == 150 && d.Gear == "1" && d.CarModel == "CarSport"));
            Assert.True(play.Manager.GameData.GameReplay);
            Assert.Equal(replay.Path, play.Manager.ReplayPath);
            Assert.True(SpinWait.SpinUntil(() => !play.Manager.GameData.GameRunning, 5000));
        }
        Assert.False(other);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void FuelAlertSettingsOutliveAGameSwitch()
    {
        File.Delete(Path.Combine("PluginsData", nameof(TrackmaniaManager), "CarSettings.json"));
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(100));
        using (var run = new ManagerRun(typeof(TrackmaniaManager)))
        {
            Assert.True(run.Until(d => d.CarModel == "CarSport"));
            run.Manager.CarManager.FuelAlertEnabled = false;
            run.Manager.CarManager.FuelAlertLaps = 3.5;
        }
        using (var back = new ManagerRun(typeof(TrackmaniaManager)))
        {
            Assert.False(back.Manager.CarManager.FuelAlertEnabled);
            Assert.Equal(3.5, back.Manager.CarManager.FuelAlertLaps);
            Assert.Equal("CarSport", Assert.Single(back.Manager.CarManager.Cars).CarModel);
        }
    }

    [Fact]
    public void ReplayFileKeepsTheTypesOfObjectMembers()
    {
        var file = Path.GetTempFileName();
        var writer = new JsonStreamerWriter<Dictionary<string, object>>(file);
        writer.Write(new Dictionary<string, object> { ["tyres"] = new[] { 1.5, 2.5 } });
        writer.Close();
        var reader = ReaderFactory.GetReader<Dictionary<string, object>>(file);
        Assert.True(reader.Read());
        Assert.Equal(new[] { 1.5, 2.5 }, Assert.IsType<double[]>(reader.Data["tyres"]));
        Assert.False(reader.Read());
        reader.Close();
        File.Delete(file);
    }
}
