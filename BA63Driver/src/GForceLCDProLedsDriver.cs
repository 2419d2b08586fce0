/*
 * Pushes colours for 17 RGB LEDs to a USB device through a vendor control transfer using
 * LibUsbDotNet. SendLeds reorders the caller's colours through a fixed mapping into a 64-byte
 * blue-green-red buffer. It skips the transfer when that buffer equals the last one sent. A failed
 * transfer closes the device, drops the handle and sets IsConnected to false.
 */
using HidSharp;
using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;
using System;
using System.Runtime.InteropServices;

namespace BA63Driver
{
    public class GForceLCDProLedsDriver : IDisposable, ILedDriver
    {
        public static UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x16c0, 0x08A6);
        /// <summary>
        /// Entry i gives the 1-based position in the caller's colour array that feeds output slot
        /// 16 - i. For example, i = 0 reads colour index 2 into bytes 48..50.
        /// </summary>
        private static int[] mapping = new int[] { 3, 2, 1, 15, 16, 17, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };

        private LibUsbDevice device;
        private byte[] oldData = null;

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        public void SendLeds(System.Drawing.Color[] rGBLedsState, int brightness)
        {
            byte[] buff = new byte[64];

            for (int i = 0; i < 17; ++i)
            {
                var index = mapping[i] - 1;
                // Positions past the end of the array become black, so a 16-colour array leaves
                // the LED fed from index 16 black.
                var color = rGBLedsState.Length > index ? rGBLedsState[index] : System.Drawing.Color.Black;
                // Slots are filled in reverse order, three bytes each with blue first, so only
                // bytes 0..50 of the 64 are used and the rest stay zero.
                buff[(16 - i) * 3] = color.B;
                buff[(16 - i) * 3 + 1] = color.G;
                buff[(16 - i) * 3 + 2] = color.R;
            }

            if (oldData != null)
                if (ByteArrayCompare(oldData, buff))
                    return;

            // A bmRequestType of 0x40 means host-to-device, vendor, device recipient; request 0x62
            // carries the whole 64-byte buffer.
            var setupPacket = new LibUsbDotNet.Main.UsbSetupPacket
            {
                RequestType = 0x40,
                Request = 0x62,
                Length = 0x40
            };

            int dataRead = 0;
            try
            {
                device.ControlTransfer(ref setupPacket, buff, 64, out dataRead);
            }
            catch (Exception)
			{
				IsConnected = false;
				try
				{
					device.Close();
				}
				catch (Exception)
				{
				}
				device = null;
			}
            // Recorded after the transfer attempt so the next call can skip an identical frame.
            oldData = buff;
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
                    SendLeds(new System.Drawing.Color[17], 0);
                }
                catch
                {
                    IsConnected = false;
                }
            }
        }

        private GForceLCDProLedsDriver(LibUsbDevice device)
        {
            this.device = device;
            if (device == null)
                throw new Exception("Device Not Found.");

            try
            {
                device.SetConfiguration(1);
                device.ClaimInterface(0);
            }
            catch (Exception)
            {
                IsConnected = false;
            }
            IsConnected = true;
        }

        /// <summary>
        /// Opens by the fixed vendor and product ids in MyUsbFinder and returns null when no device
        /// matches.
        /// </summary>
        public static ILedDriver GetDevice(int pid = 512)
        {
            var device = UsbDevice.OpenUsbDevice(MyUsbFinder) as LibUsbDevice;

            if (device != null)
            {
                return new GForceLCDProLedsDriver(device);
            }

            return null;
        }

        public void Dispose()
        {
            device?.Close();
        }

        public void Clear()
        {
            // A new Color array holds Color.Empty, whose R, G and B are zero, and the 17th LED
            // falls back to black, so every LED byte is zero.
            SendLeds(new System.Drawing.Color[16], 20);
        }
    }
}
