/*
 * Drives the SerialDash plugin against a fake Arduino dashboard on a Linux pseudo-terminal.
 * DashDevice runs two threads: ReadFrames unwraps and acknowledges datagrams and queues their
 * payload, and RunCommands takes that payload as commands, answering queries and keeping display
 * data in Commands. The tests limit the serial scanner to that port, then check the detected
 * details, the data a running game sends, and the button presses that come back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ArqSerialLib;
using SerialDash;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash;
using WoteverCommon;
using Xunit;

/// <summary>
/// Stand-in for an Arduino dashboard (its firmware is not here) at the far end of a pty: reads the
/// ARQ datagrams, acknowledges each one whose CRC-8 matches and NACKs the others, answers the
/// scanner's queries and the button reads, and keeps the last data of each output command.
/// With listed, the pty is also linked as /dev/ttyUSB... so that the port list shows it (needs root).
/// </summary>
internal sealed class DashDevice : IDisposable
{
    [DllImport("libc")] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc")] static extern int symlink(string target, string link);
    [DllImport("libc")] static extern int read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern int write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern int close(int fd);

    readonly int master;
    readonly string link;
    readonly byte[] buffer = new byte[256];
    readonly BlockingCollection<byte> payload = new BlockingCollection<byte>();
    readonly Thread[] threads;
    /// <summary>
    /// count and position track the bytes read into buffer and the bytes consumed by Next; lastId
    /// starts at -1 so the first datagram id is never taken for a repeat.
    /// </summary>
    int count, position, lastId = -1;
    volatile bool disposed;

    public DashDevice(string uniqueId, bool listed)
    {
        UniqueId = uniqueId;
        // On Linux these flags are O_RDWR, O_NOCTTY and O_NONBLOCK, so a read returns at once when
        // the plugin has sent nothing.
        master = posix_openpt(2 | 0x100 | 0x800);
        grantpt(master);
        unlockpt(master);
        PortName = Marshal.PtrToStringAnsi(ptsname(master));
        if (listed)
        {
            // For a slave path such as /dev/pts/3, the link becomes /dev/ttyUSBdash3.
            link = "/dev/ttyUSBdash" + PortName.Split('/').Last();
            File.Delete(link);
            Assert.Equal(0, symlink(PortName, link));
            PortName = link;
        }
        threads = new[] { new Thread(ReadFrames) { IsBackground = true }, new Thread(RunCommands) { IsBackground = true } };
        foreach (var thread in threads)
            thread.Start();
    }

    public string PortName { get; }
    public string UniqueId { get; }
    public byte Buttons { get; set; }
    public bool CorruptNextDatagram { get; set; }
    public ConcurrentQueue<byte> Received { get; } = new ConcurrentQueue<byte>();
    public ConcurrentDictionary<char, byte[]> Commands { get; } = new ConcurrentDictionary<char, byte[]>();

    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        // Completing payload makes the pending Take in RunCommands throw InvalidOperationException
        // once it is empty, which ends that thread.
        payload.CompleteAdding();
        if (link != null)
            File.Delete(link);
        // The master is non-blocking, so both threads see disposed and end before its number is freed.
        foreach (var thread in threads)
            thread.Join(1000);
        close(master);
    }

    byte Next()
    {
        // A non-blocking read returns -1 when no bytes are waiting; Math.Max turns that into 0,
        // and the loop sleeps 5 ms before polling again.
        while (position == count)
        {
            // ObjectDisposedException is an InvalidOperationException, so ReadFrames ends through
            // its catch.
            if (disposed)
                throw new ObjectDisposedException(PortName);
            position = 0;
            count = Math.Max(0, read(master, buffer, (IntPtr)buffer.Length));
            if (count == 0)
                Thread.Sleep(5);
        }
        return buffer[position++];
    }

    void Send(params byte[] data)
    {
        // The lock serializes the replies of the two threads so their bytes never interleave on
        // the pty.
        lock (buffer)
            write(master, data, (IntPtr)data.Length);
    }

    void ReadFrames()
    {
        try
        {
            while (true)
            {
                // A datagram starts with two 0x01 bytes, followed by the id, the length, that many
                // data bytes, and a CRC-8 over the id, length and data; other bytes are skipped
                // until a header appears.
                if (Next() != 1 || Next() != 1)
                    continue;
                byte id = Next(), length = Next();
                var data = Enumerable.Range(0, length).Select(i => Next()).ToArray();
                var crc = Next();
                if (CorruptNextDatagram)
                {
                    // Flipping one bit of the first data byte makes the CRC check fail once, so
                    // the device sends a NACK for that datagram.
                    data[0] ^= 0x40;
                    CorruptNextDatagram = false;
                }
                if (CRC8.ComputeChecksum(new[] { id, length }, data) != crc)
                {
                    // A NACK is 4, id, 0, and an acknowledgement is 3, id.
                    Send(4, id, 0);
                    continue;
                }
                Send(3, id);
                // A datagram resent with the same id is acknowledged again, but its payload is not
                // queued a second time.
                if (id == lastId)
                    continue;
                lastId = id;
                foreach (var b in data)
                {
                    Received.Enqueue(b);
                    payload.Add(b);
                }
            }
        }
        catch (InvalidOperationException) { }
    }

    void RunCommands()
    {
        try
        {
            while (true)
            {
                // Each command starts with the byte 3 followed by a command letter; bytes outside
                // a command are skipped.
                if (payload.Take() != 3)
                    continue;
                var command = (char)payload.Take();
                switch (command)
                {
                    // Command '1' carries one data byte, and the 'h' reply is the ConnectedModel
                    // that the scanner test expects.
                    case '1': payload.Take(); Send(8, (byte)'h'); break;
                    case '0': Line("NIJ"); break;
                    // Type 8 replies carry bytes and type 6 replies carry a text line; from these
                    // answers the scanner test expects 1 module, 8 RGB LEDs and 8 additional
                    // buttons.
                    case '4': Send(8, 8); break;
                    case '2': Send(8, 1); break;
                    case 'B': Send(8, 0); break;
                    case 'J': Send(8, 8); break;
                    case 'N': Line("Dash"); break;
                    case 'I': Line(UniqueId); break;
                    // The button read returns the current Buttons byte, which the second test sets
                    // to press and then release.
                    case 'C': Send(8, Buttons, 8, 0); break;
                    // Output commands carry 3, 8 or 24 data bytes, and only the last data of each
                    // command is kept.
                    case '3': Keep(command, 3); break;
                    case '5': Keep(command, 8); break;
                    case '6': Keep(command, 24); break;
                }
            }
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// For "Dash" this sends 6, 5, the four letters, a newline and 0x20; the length counts the
    /// newline.
    /// </summary>
    void Line(string text) => Send(new byte[] { 6, (byte)(text.Length + 1) }.Concat(Encoding.ASCII.GetBytes(text + "\n")).Concat(new byte[] { 0x20 }).ToArray());

    void Keep(char command, int length) => Commands[command] = Enumerable.Range(0, length).Select(i => payload.Take()).ToArray();
}

/// <summary>
/// Runs one after another with other tests of this collection, since the second test writes the
/// ManiaPlanet_Telemetry map.
/// </summary>
[Collection("ManiaPlanet_Telemetry")]
public class SerialDashTests
{
    static void ScanOnly(DashDevice device)
    {
        SerialPortHelper.ScanMode = SerialScanMode.WhiteList;
        SerialPortHelper.WhiteList = new List<string> { device.PortName.ToUpper() };
    }

    [Fact]
    public void ScannerFindsTheDeviceAndItsDetailsThenClosesItsPort()
    {
        using (var device = new DashDevice("A1B2", listed: true))
        {
            ScanOnly(device);
            DeviceDetails found = null;
            var ended = false;
            ComportScanner.DeviceDetectedDelegate detected = (name, port, details) => found = details;
            EventHandler end = (s, e) => ended = true;
            ComportScanner.DeviceDetected += detected;
            ComportScanner.FullScanEnded += end;
            ComportScanner.RequestFullScan();
            Assert.True(SpinWait.SpinUntil(() => ended, 20000));
            // The scanner events are static, so the handlers are removed before the checks to keep
            // them out of later tests.
            ComportScanner.DeviceDetected -= detected;
            ComportScanner.FullScanEnded -= end;
            Assert.Equal(("Dash", "A1B2", 'h', device.PortName), (found.DeviceName, found.UniqueId, found.ConnectedModel, found.PortName));
            Assert.Equal((1, 8, 8, false), (found.TM1638ModulesCount, found.RGBLedsCount, found.AdditionalButtonsCount, found.InUse));
        }
    }

    [Fact]
    public void GameDataReachesTheConfiguredDashboardAndItsButtonsComeBack()
    {
        // The settings file is written before ArduinoDevices loads it, and it binds one dashboard
        // to unique id C3D4 with button reads turned on.
        new List<DashSettings> { new DashSettings { deviceUniqueId = "C3D4", readButtons = true } }.ToJsonFile("PluginsData\\ArduinoPlugin.json");
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(213));
        using (var device = new DashDevice("C3D4", listed: true))
        {
            ScanOnly(device);
            var plugins = GameSwitch.To("Trackmania");
            var devices = new ArduinoDevices(plugins);
            try
            {
                var controller = devices.Settings.Single().Controller;
                var pressed = Buttons.ButtonNone;
                var ran = 0;
                controller.TM1638_ButtonChanged += (c, module, buttons) => pressed = buttons;
                plugins.AddAction<SerialDashTests>("Pressed", (p, a) => ran++);
                // The trigger names device C3D4, module 1 and Button3, and a long press on it
                // should run the Pressed action.
                plugins.Settings.InputActionMapping.Add(new InputMapping { Trigger = "ArduinoDevices.C3D4.Module1.Button3", Target = "SerialDashTests.Pressed", PressType = PressType.Long });
                // The test waits for a '6' command to show that output is flowing; '5' then holds
                // the 8 text characters shown for the game, including 213 from the Trackmania
                // sample.
                Assert.True(SpinWait.SpinUntil(() => device.Commands.ContainsKey('6'), 20000));
                Assert.Equal("2    213", Encoding.ASCII.GetString(device.Commands['5']));
                Assert.Equal(new byte[] { 7, 0xFF, 0 }, device.Commands['3']);
                Assert.Equal(new byte[] { 255, 0, 0 }, device.Commands['6'].Take(3));
                device.Buttons = (byte)Buttons.Button3;
                Assert.True(SpinWait.SpinUntil(() => pressed == Buttons.Button3, 5000));
                // Holding Button3 for 600 ms before release is what the Long press type is
                // expected to need, and ran equal to 1 shows the action fired once.
                Thread.Sleep(600);
                device.Buttons = 0;
                Assert.True(SpinWait.SpinUntil(() => pressed == Buttons.ButtonNone, 5000));
                Assert.Equal(1, ran);
                // Disposing the device ends its threads and closes the pty, after which the plugin
                // is expected to drop the connection.
                device.Dispose();
                Assert.True(SpinWait.SpinUntil(() => devices.Settings[0].ConnectedDevice == null, 5000));
            }
            finally
            {
                devices.End();
                GameSwitch.Stop(plugins);
                File.Delete("PluginsData\\ArduinoPlugin.json");
                File.Delete("PluginsData\\PluginManagerSettings.json");
            }
        }
    }
}
