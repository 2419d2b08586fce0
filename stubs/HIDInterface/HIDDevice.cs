// Replaces the HID helper the BA63 and PSE drivers use (namespace BA63Driver.HIDInterface, not served),
// built on HidSharp: lists HID devices by vendor/product id and writes output reports to one of them.
using System.Linq;
using HidSharp;

namespace BA63Driver.HIDInterface
{
    public class HIDDevice
    {
        public class Details
        {
            public int VID, PID, OUT_reportByteLength;
            public string devicePath;
        }

        // Where devices are looked up: HidSharp's list of this machine's devices, or one a host hands in.
        public static DeviceList Devices = DeviceList.Local;

        private HidStream stream;

        public static Details[] getConnectedDevices(int vid, int pid)
        {
            return Devices.GetHidDevices(vid, pid).Select(d => new Details { VID = d.VendorID, PID = d.ProductID, OUT_reportByteLength = d.GetMaxOutputReportLength(), devicePath = d.DevicePath }).ToArray();
        }

        public HIDDevice(string devicePath, bool useAsyncReads)
        {
            stream = Devices.GetHidDevices().First(d => d.DevicePath == devicePath).Open();
        }

        // report[0] is the report id; the report is zero-padded to the device's output report length.
        public void write(byte[] report)
        {
            var buff = new byte[stream.Device.GetMaxOutputReportLength()];
            report.CopyTo(buff, 0);
            stream.Write(buff);
        }

        public void close()
        {
            stream.Close();
        }
    }
}
