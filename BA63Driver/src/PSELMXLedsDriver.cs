/*
 * Drives 16 RGB LEDs on a HID device through HidSharp feature reports. SendLeds packs each LED as
 * red, green, blue and a clamped brightness byte into 64 bytes, and drops the frame if it matches
 * the last one. It then sends the frame as four 16-byte feature reports followed by a fifth report
 * of zeros. A failed report disposes the stream and marks the driver disconnected, after which all
 * sends are skipped.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace BA63Driver
{
    public class PSELMXLedsDriver : IDisposable, ILedDriver
    {
        private HidSharp.HidDevice device;
        private HidSharp.HidStream stream;
        private byte[] oldData = null;

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Uses a 32-byte report: byte 0 is zero, byte 1 is the packet id, and the data starts at
        /// byte 2. Callers here pass at most 16 bytes.
        /// </summary>
        private void SendControlSequence(HidSharp.HidDevice device, byte packetId, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    byte[] buff = new byte[32];
                    buff[0] = 0x00;
                    buff[1] = packetId;
                    Array.Copy(data, 0, buff, 2, data.Length);
                    this.stream.SetFeature(buff);
                }
                catch (Exception)
                {
                    stream.Dispose();
                    stream = null;
                    IsConnected = false;
                }
            }
        }

        public void SendLeds(Color[] rGBLedsState, int brightness)
        {
            byte[] buff = new byte[64];

            for (int i = 0; i < 16; ++i)
            {
                var color = rGBLedsState.Length > i ? rGBLedsState[i] : Color.Black;
                buff[i * 4] = color.R;
                buff[i * 4 + 1] = color.G;
                buff[i * 4 + 2] = color.B;
                // Clamps brightness to 0..31; for example, 40 becomes 31 and -5 becomes 0.
                buff[i * 4 + 3] = (byte)Math.Min(0x1f, Math.Max(0, brightness));
            }

            if (oldData != null)
                if (ByteArrayCompare(oldData, buff))
                    return;

            oldData = buff;
            // Packet ids 0x02, 0x03, 0x07 and 0x08 carry LEDs 0-3, 4-7, 8-11 and 12-15 in that
            // order, and 0x09 follows with six zero bytes.
            SendControlSequence(device, (byte)0x02, buff.Take(16).ToArray());
            SendControlSequence(device, (byte)0x03, buff.Skip(16).Take(16).ToArray());
            SendControlSequence(device, (byte)0x07, buff.Skip(32).Take(16).ToArray());
            SendControlSequence(device, (byte)0x08, buff.Skip(48).Take(16).ToArray());
            SendControlSequence(device, (byte)0x09, new byte[6]);
        }

        static bool ByteArrayCompare(byte[] b1, byte[] b2)
        {
            // Validate buffers are the same length.
            // This also ensures that the count does not exceed the length of either buffer.  
            return b1.Length == b2.Length && memcmp(b1, b2, b1.Length) == 0;
        }

        public bool IsConnected { get; private set; } = true;

        public void Reset()
        {
            if (IsConnected)
            {
                try
                {
                    // Reset builds its own 32-byte feature report with byte 1 set to 0x40 instead
                    // of going through SendControlSequence. A failure here only clears IsConnected
                    // and leaves the stream undisposed.
                    byte[] buff = new byte[32];

                    buff[1] = 0x40;
                    this.stream.SetFeature(buff);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        private PSELMXLedsDriver(HidSharp.HidDevice device)
        {
            this.device = device;
            // On success, TryOpen fills stream; on failure, IsConnected is false and every send is
            // skipped.
            if (device.TryOpen(out this.stream))
            {
                IsConnected = true;
                return;
            }
            IsConnected = false;
        }

        public static ILedDriver GetDevice(int pid = 512)
        {
            // Both lookups use vendor 1240; the second product id is tried only when no device
            // with the first is listed.
            var hidDevice = HidSharp.DeviceList.Local.GetHidDevices(1240, 0x32AF).FirstOrDefault()
                        ?? HidSharp.DeviceList.Local.GetHidDevices(1240, 0xF1CB).FirstOrDefault();

            if (hidDevice != null)
            {
                return new PSELMXLedsDriver(hidDevice);
            }

            return null;
        }

        public void Dispose()
        {
            // Only the stream is disposed; it is null after a failed open or a failed report.
            stream?.Dispose();
        }

        public void Clear()
        {
            // Sets every LED to zero colour with the brightness byte at 20.
            SendLeds(new Color[16], 20);
        }
    }
}
