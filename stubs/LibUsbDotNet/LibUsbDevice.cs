// Replaces LibUsbDotNet's LibUsbDevice (not served): an open libusb-1.0 device handle.
using System;
using System.Runtime.InteropServices;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.LibUsb
{
    public class LibUsbDevice : UsbDevice
    {
        const string Lib = "libusb-1.0.so.0";
        [DllImport(Lib)] internal static extern int libusb_init(out IntPtr ctx);
        [DllImport(Lib)] internal static extern IntPtr libusb_open_device_with_vid_pid(IntPtr ctx, ushort vid, ushort pid);
        [DllImport(Lib)] static extern int libusb_set_configuration(IntPtr handle, int configuration);
        [DllImport(Lib)] static extern int libusb_claim_interface(IntPtr handle, int iface);
        [DllImport(Lib)] static extern int libusb_release_interface(IntPtr handle, int iface);
        [DllImport(Lib)] static extern int libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout);
        [DllImport(Lib)] static extern void libusb_close(IntPtr handle);

        private IntPtr handle;
        private int claimed = -1;

        internal LibUsbDevice(IntPtr handle)
        {
            this.handle = handle;
        }

        // For a host that plays the device in-process.
        protected LibUsbDevice()
        {
        }

        public virtual bool SetConfiguration(byte config)
        {
            return libusb_set_configuration(handle, config) == 0;
        }

        public virtual bool ClaimInterface(int interfaceID)
        {
            if (libusb_claim_interface(handle, interfaceID) != 0)
                return false;
            claimed = interfaceID;
            return true;
        }

        public virtual bool ControlTransfer(ref UsbSetupPacket setupPacket, object buffer, int bufferLength, out int lengthTransferred)
        {
            // Unlike LibUsbDotNet, which pins any array passed as the buffer, this stub casts the
            // buffer to byte[], so any other array type throws InvalidCastException.
            var result = libusb_control_transfer(handle, setupPacket.RequestType, setupPacket.Request, (ushort)setupPacket.Value, (ushort)setupPacket.Index, (byte[])buffer, (ushort)Math.Min(bufferLength, setupPacket.Length), 1000);
            lengthTransferred = Math.Max(0, result);
            return result >= 0;
        }

        public virtual bool Close()
        {
            if (claimed >= 0)
                libusb_release_interface(handle, claimed);
            libusb_close(handle);
            handle = IntPtr.Zero;
            return true;
        }
    }
}
