// Replaces LibUsbDotNet.Main's UsbDeviceFinder and UsbSetupPacket (not served).
namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        internal readonly int Vid, Pid;

        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }

    // The setup packet of a USB control transfer.
    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;
    }
}
