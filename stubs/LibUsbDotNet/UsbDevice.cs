// Replaces LibUsbDotNet's UsbDevice (not served): opens the first USB device a finder matches,
// through libusb-1.0 (Debian package libusb-1.0-0).
using System;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        private static IntPtr context;

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            try
            {
                if (context == IntPtr.Zero && LibUsbDevice.libusb_init(out context) != 0)
                    return null;
                var handle = LibUsbDevice.libusb_open_device_with_vid_pid(context, (ushort)finder.Vid, (ushort)finder.Pid);
                return handle == IntPtr.Zero ? null : new LibUsbDevice(handle);
            }
            catch (DllNotFoundException)
            {
                // Without libusb no USB device can be reached.
                return null;
            }
        }
    }
}
