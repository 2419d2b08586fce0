/*
 * Drives a two-line text display over HID. GetDevice finds the first matching device, wraps it,
 * selects a character set and clears the screen. After that, each public call becomes one 32-byte
 * report, written by SendControlSequence or, for Reset, written directly. Any write failure sets
 * IsConnected to false, and every later send is then silently skipped, so callers should poll
 * IsConnected to notice a lost device.
 */
using BA63Driver.HIDInterface;
using System;
using System.Linq;
using System.Text;

namespace BA63Driver
{
    public class BA63Driver : IDisposable
    {
        private static byte[][] CURSORTOLINEMESSAGE = new byte[][]
        {
                new byte[]{ 0x1b, 0x5b, 0x31, 0x3b, 0x31, 0x48},
                new byte[]{ 0x1b, 0x5b, 0x32, 0x3b, 0x31, 0x48}
        };

        private HIDDevice device;

        public bool IsConnected { get; private set; } = true;

        private BA63Driver(HIDDevice device)
        {
            this.device = device;
            IsConnected = true;
        }

        /// <summary>
        /// Frames the payload as byte 0 = 0x02, byte 2 = payload length, then the payload from byte
        /// 3, which leaves room for 29 bytes. A longer payload makes Array.Copy throw, which is
        /// caught here and marks the device disconnected.
        /// </summary>
        private void SendControlSequence(HIDDevice device, byte[] data)
        {
            if (IsConnected)
            {
                try
                {
                    byte[] buff = new byte[32];
                    buff[0] = 0x02;
                    buff[2] = (byte)(data.Length);
                    Array.Copy(data, 0, buff, 3, data.Length);
                    device.write(buff);
                }
                catch (Exception)
                {
                    IsConnected = false;
                }
            }
        }

        public static BA63Driver GetDevice(int pid = 0x200)
        {
            // The extra OUT_reportByteLength check keeps only devices whose output report is 33
            // bytes long.
            var deviceInfo = HIDDevice.getConnectedDevices(0xaa7, pid).Where(i => ((i.VID == 0xaa7) && (i.PID == pid) && (i.OUT_reportByteLength == 33))).FirstOrDefault();

            if (deviceInfo != null)
            {
                var retval = new BA63Driver(new HIDDevice(deviceInfo.devicePath, false));
                // Runs before the driver is handed out, so callers always start with this
                // character set and an empty screen.
                retval.SetCharset(0x31);
                retval.ClearScreen();
                return retval;
            }

            return null;
        }

        public void SetCharset(byte chrset)
        {
            SendControlSequence(device, new byte[] { 0x1b, 0x52, chrset });
        }

        public void ClearScreen()
        {
            SendControlSequence(device, new byte[] { 0x1b, 0x5b, 0x32, 0x4a });
        }

        public void PrintChar(char chr)
        {
            SendControlSequence(device, Encoding.GetEncoding("cp858").GetBytes(new char[] { chr }));
        }

        public void Reset()
        {
            if (IsConnected)
            {
                try
                {
                    byte[] buff = new byte[32];

                    buff[1] = 0x40;
                    device.write(buff);
                }
                catch (Exception)
                {
                    IsConnected = false;
                }
            }
        }

        public void SetCursorPosition(int line)
        {
            SendControlSequence(device, CURSORTOLINEMESSAGE[line - 1]);
        }

        public void Write(string text)
        {
            // Encodes the text as code page 858 and cuts it to 20 bytes, one byte per character; a
            // 25-character string sends only its first 20.
            byte[] message = Encoding.GetEncoding("cp858").GetBytes(text).Take(20).ToArray();
            SendControlSequence(device, message);
        }

        public void Dispose()
        {
            device.close();
        }
    }
}
