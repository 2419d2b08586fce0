/*
 * Checks the display and LED drivers against in-process fake HID and USB devices that record every
 * report or control transfer written to them, comparing the records byte for byte with expected
 * frames. For HID drivers found through a device list, a test replaces the static
 * HIDDevice.Devices with a FakeList before calling GetDevice, so every test that uses it
 * overwrites shared state. The other drivers are built over a fake through their private
 * constructors. Expected frames are built with Report, which zero-pads to the device's report
 * length, and Rgba, which lays out the two test colours followed by LEDs that are off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using BA63Driver;
using BA63Driver.HIDInterface;
using HidSharp;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;
using Xunit;

public class BA63DriverTests
{
    // In-process HID device: records the output and feature reports written to it.
    class FakeHid : HidDevice
    {
        /// <summary>
        /// Output reports and feature reports go into this one list in call order, so a test sees
        /// how the two kinds interleave.
        /// </summary>
        public readonly List<byte[]> Sent = new List<byte[]>();
        public bool Closed;
        readonly int vid, pid, outLength;
        public FakeHid(int vid, int pid, int outLength) { this.vid = vid; this.pid = pid; this.outLength = outLength; }
        /// <summary>
        /// The path includes the output length, so two fakes with the same IDs, as in the BA63
        /// test, still have distinct paths.
        /// </summary>
        public override string DevicePath => $"fake/{vid}/{pid}/{outLength}";
        public override int VendorID => vid;
        public override int ProductID => pid;
        public override int ReleaseNumberBcd => 0;
        public override int GetMaxInputReportLength() => 0;
        /// <summary>
        /// This value decides how long the output reports are: the expected frames are padded to
        /// it, for example 37 for the PSE LEDs.
        /// </summary>
        public override int GetMaxOutputReportLength() => outLength;
        public override int GetMaxFeatureReportLength() => 32;
        public override string GetFileSystemName() => DevicePath;
        /// <summary>
        /// Opening the device returns a FakeStream, so no operating-system handle is involved.
        /// </summary>
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration c) => new FakeStream(this);
    }

    class FakeStream : HidStream
    {
        readonly FakeHid dev;
        public FakeStream(FakeHid dev) : base(dev) { this.dev = dev; }
        /// <summary>
        /// The written slice is copied, so a driver that later reuses its buffer cannot change what
        /// was recorded.
        /// </summary>
        public override void Write(byte[] b, int o, int c) => dev.Sent.Add(b.Skip(o).Take(c).ToArray());
        public override void SetFeature(byte[] b, int o, int c) => dev.Sent.Add(b.Skip(o).Take(c).ToArray());
        /// <summary>
        /// Reads throw, so any test that makes a driver read from the device fails; the tested
        /// drivers only write.
        /// </summary>
        public override void GetFeature(byte[] b, int o, int c) => throw new NotSupportedException();
        public override int Read(byte[] b, int o, int c) => throw new NotSupportedException();
        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }
        /// <summary>
        /// Closing the stream marks the device, which the dispose test checks.
        /// </summary>
        protected override void Dispose(bool disposing) { dev.Closed = true; base.Dispose(disposing); }
    }

    class FakeList : DeviceList
    {
        readonly Device[] devices;
        public FakeList(params Device[] devices) { this.devices = devices; }
        /// <summary>
        /// Every device is returned whatever the caller filters on; picking the right one is left
        /// to the driver.
        /// </summary>
        public override IEnumerable<Device> GetAllDevices() => devices;
        public override bool AreDriversBeingInstalled => false;
    }

    // In-process USB device: records the control transfers.
    class FakeUsb : LibUsbDevice
    {
        public readonly List<(UsbSetupPacket Setup, byte[] Data)> Sent = new List<(UsbSetupPacket, byte[])>();
        public bool Closed;
        public override bool SetConfiguration(byte config) => true;
        public override bool ClaimInterface(int interfaceID) => true;
        /// <summary>
        /// Each transfer is recorded with a copy of its first length bytes and reported as fully
        /// sent and successful.
        /// </summary>
        public override bool ControlTransfer(ref UsbSetupPacket setup, object buffer, int length, out int transferred)
        {
            Sent.Add((setup, ((byte[])buffer).Take(length).ToArray()));
            transferred = length;
            return true;
        }
        /// <summary>
        /// The assignment's value, true, is what Close returns.
        /// </summary>
        public override bool Close() => Closed = true;
    }

    // PSELMXLedsDriver and GForceLCDProLedsDriver find their devices in static lists of this machine,
    // so they are made over a stand-in device through their private constructors.
    static T Driver<T>(object device) => (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { device }, null);

    /// <summary>
    /// Parts are concatenated and copied into a zero-filled array of the given length; for example
    /// Report(37, {2}) is 2 followed by 36 zeros. Parts longer than the length make CopyTo throw.
    /// </summary>
    static byte[] Report(int length, params byte[][] parts)
    {
        var r = new byte[length];
        parts.SelectMany(p => p).ToArray().CopyTo(r, 0);
        return r;
    }

    /// <summary>
    /// Only the first two LEDs get a colour; every other LED in the expected frames is off.
    /// </summary>
    static readonly Color[] Colours = { Color.Red, Color.FromArgb(1, 2, 3) };

    // Colours as 16 LEDs of R, G, B, brightness.
    static byte[] Rgba(byte brightness, int from, int count) =>
        new byte[] { 255, 0, 0, brightness, 1, 2, 3, brightness }.Concat(Enumerable.Range(0, 14).SelectMany(_ => new byte[] { 0, 0, 0, brightness })).Skip(from).Take(count).ToArray();

    [Fact]
    public void Ba63TextAndCursorBecomeHidReports()
    {
        var dev = new FakeHid(0xAA7, 0x200, 33);
        // Both fakes share vendor and product IDs; the reports are expected on the 33-byte one.
        HIDDevice.Devices = new FakeList(new FakeHid(0xAA7, 0x200, 32), dev);
        var ba63 = BA63Driver.BA63Driver.GetDevice();
        ba63.SetCursorPosition(2);
        ba63.Write("Lap 3 \u20ac 1:23.456 P1/20");
        ba63.PrintChar('\u20ac');

        // Each report is 2, 0, a payload length, then the payload. Three command reports come
        // before the text. The text report carries 20 characters, "Lap 3 " (6), the euro as 0xd5
        // (1) and " 1:23.456 P1/" (13), so the trailing "20" is not sent. PrintChar maps the euro
        // to the same byte.
        Assert.Equal(new[]
        {
            Report(33, new byte[] { 2, 0, 3, 0x1b, 0x52, 0x31 }),
            Report(33, new byte[] { 2, 0, 4, 0x1b, 0x5b, 0x32, 0x4a }),
            Report(33, new byte[] { 2, 0, 6, 0x1b, 0x5b, 0x32, 0x3b, 0x31, 0x48 }),
            Report(33, new byte[] { 2, 0, 20 }, Encoding.ASCII.GetBytes("Lap 3 "), new byte[] { 0xd5 }, Encoding.ASCII.GetBytes(" 1:23.456 P1/")),
            Report(33, new byte[] { 2, 0, 1, 0xd5 }),
        }, dev.Sent);
    }

    [Fact]
    public void PseLedsFrameBecomesTwoOutputReports()
    {
        var dev = new FakeHid(0x04D8, 0x4BB4, 37);
        HIDDevice.Devices = new FakeList(dev);
        PSELedsDriver.GetDevice().SendLeds(Colours, 40);

        // Report 2 carries LEDs 0 to 7 and report 3 carries LEDs 8 to 15, one ID byte plus 32 data
        // bytes each, padded to 37. A level of 40 shows as a brightness byte of 31.
        Assert.Equal(new[] { Report(37, new byte[] { 2 }, Rgba(31, 0, 32)), Report(37, new byte[] { 3 }, Rgba(31, 32, 32)) }, dev.Sent);
    }

    [Fact]
    public void PseLmxFrameBecomesFiveFeatureReports()
    {
        // An output length of 0 with a feature length of 32: this driver sends feature reports.
        var dev = new FakeHid(1240, 0x32AF, 0);
        Driver<PSELMXLedsDriver>(dev).SendLeds(Colours, -5);

        // Reports 2, 3, 7 and 8 carry 4 LEDs each; for example, i = 1 gives report 3 with Rgba(0,
        // 16, 16), LEDs 4 to 7. A closing report 9 carries no data. A level of -5 shows as
        // brightness 0.
        Assert.Equal(new[] { 2, 3, 7, 8 }.Select((id, i) => Report(32, new byte[] { 0, (byte)id }, Rgba(0, i * 16, 16))).Append(Report(32, new byte[] { 0, 9 })), dev.Sent);
    }

    [Fact]
    public void GForceFrameBecomesOneControlTransfer()
    {
        var dev = new FakeUsb();
        // Each colour's components are i, 100 + i and 200 + i, so every byte in the transfer names
        // the LED it came from.
        var colours = Enumerable.Range(0, 17).Select(i => Color.FromArgb(i, 100 + i, 200 + i)).ToArray();
        Driver<GForceLCDProLedsDriver>(dev).SendLeds(colours, 20);

        var (setup, data) = Assert.Single(dev.Sent);
        // The whole frame goes out as one vendor control transfer of 64 bytes.
        Assert.Equal((0x40, 0x62, 64), (setup.RequestType, setup.Request, setup.Length));
        Assert.Equal(new byte[] { 202, 102, 2 }, data.Skip(48).Take(3));   // slot 0 is LED 3, in B, G, R
        Assert.Equal(new byte[] { 213, 113, 13 }, data.Take(3));           // slot 16 is LED 14
        Assert.Equal(new byte[] { 214, 114, 14 }, data.Skip(39).Take(3));  // slot 3 is LED 15
        // Only the first 51 bytes, 17 slots of 3, carry colours; bytes 51 to 63 stay zero.
        Assert.All(data.Skip(51), b => Assert.Equal(0, b));
    }

    [Fact]
    public void UnchangedFrameIsNotSentAgain()
    {
        var dev = new FakeHid(0x04D8, 0x4BB4, 37);
        HIDDevice.Devices = new FakeList(dev);
        var leds = PSELedsDriver.GetDevice();
        leds.SendLeds(Colours, 10);
        leds.SendLeds(Colours, 10);
        // Sending the same colours and level twice adds nothing after the first pair of reports.
        Assert.Equal(2, dev.Sent.Count);
        leds.SendLeds(Colours, 11);
        // A change of level alone is enough to send both reports again.
        Assert.Equal(4, dev.Sent.Count);
    }

    [Fact]
    public void ResetTurnsPseLedsOffAndDisposeClosesTheDevices()
    {
        var pse = new FakeHid(0x04D8, 0x4BB4, 37);
        HIDDevice.Devices = new FakeList(pse);
        var leds = PSELedsDriver.GetDevice();
        leds.SendLeds(Colours, 10);
        leds.Reset();
        // After the two frame reports, Reset sends reports 2 and 3 with every data byte zero,
        // brightness included.
        Assert.Equal(new[] { Report(37, new byte[] { 2 }), Report(37, new byte[] { 3 }) }, pse.Sent.Skip(2));

        var lmx = new FakeHid(1240, 0x32AF, 0);
        var usb = new FakeUsb();
        var lmxLeds = Driver<PSELMXLedsDriver>(lmx);
        lmxLeds.Reset();
        // The LMX reset is a single feature report, with no LED data.
        Assert.Equal(new[] { Report(32, new byte[] { 0, 0x40 }) }, lmx.Sent);
        lmxLeds.Dispose();
        Driver<GForceLCDProLedsDriver>(usb).Dispose();
        // Disposing each driver closes its device: the HID one through its stream, the USB one
        // through Close.
        Assert.True(lmx.Closed && usb.Closed);
    }
}
