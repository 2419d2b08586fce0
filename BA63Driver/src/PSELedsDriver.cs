/*
 * Drives 16 RGB LEDs on a HID device through the HIDInterface wrapper. SendLeds packs each LED as
 * red, green, blue and a clamped brightness byte into 64 bytes and skips identical frames. It then
 * writes the frame as two 37-byte reports of 32 data bytes each. A write failure sets IsConnected
 * to false, and later sends are skipped.
 */
using HidSharp;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace BA63Driver
{
    public class PSELedsDriver : IDisposable, ILedDriver
    {
        private HIDInterface.HIDDevice device;
        private byte[] oldData = null;

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Byte 0 holds the packet id and the data starts at byte 1, so a 32-byte payload fills
        /// bytes 1..32 and the last four bytes stay zero.
        /// </summary>
        private void SendControlSequence(HIDInterface.HIDDevice device, byte packetId, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    var buff = new byte[37];
                    buff[0] = packetId;
                    Array.Copy(data, 0, buff, 1, data.Length);
                    device.write(buff);
                }
                catch (Exception)
                {
                    IsConnected = false;
                }
            }
        }

        public void SendLeds(System.Drawing.Color[] rGBLedsState, int brightness)
        {
            byte[] buff = new byte[64];

            for (int i = 0; i < 16; ++i)
            {
                var color = rGBLedsState.Length > i ? rGBLedsState[i] : System.Drawing.Color.Black;
                buff[i * 4] = color.R;
                buff[i * 4 + 1] = color.G;
                buff[i * 4 + 2] = color.B;
                // Applies the same 0..31 clamp, so a brightness of 100 is sent as 31.
                buff[i * 4 + 3] = (byte)Math.Min(0x1f, Math.Max(0, brightness));
            }

            if (oldData != null)
                if (ByteArrayCompare(oldData, buff))
                    return;

            oldData = buff;
            // Packet 0x02 carries LEDs 0-7 and packet 0x03 carries LEDs 8-15.
            SendControlSequence(device, (byte)0x02, buff.Take(32).ToArray());
            SendControlSequence(device, (byte)0x03, buff.Skip(32).Take(32).ToArray());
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
                    // With brightness 0, every fourth byte is zero, so this frame differs from
                    // Clear's, whose brightness bytes are 20, and a Reset after a Clear is not
                    // skipped as a duplicate.
                    SendLeds(new System.Drawing.Color[16], 0);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        private PSELedsDriver(HIDInterface.HIDDevice device)
        {
            this.device = device;
            IsConnected = true;
        }

        public static ILedDriver GetDevice(int pid = 512)
        {
            // Takes the first device listed for these fixed vendor and product ids and returns
            // null when none is found.
            var deviceInfo = HIDInterface.HIDDevice.getConnectedDevices(0x04D8, 0x4BB4).FirstOrDefault();

            if (deviceInfo != null)
            {
                return new PSELedsDriver(new HIDInterface.HIDDevice(deviceInfo.devicePath, false));
            }

            return null;
        }

        public void Dispose()
        {
            device.close();
        }

        public void Clear()
        {
            SendLeds(new System.Drawing.Color[16], 20);
        }
    }
}
