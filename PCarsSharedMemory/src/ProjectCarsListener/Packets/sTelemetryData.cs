using System.Runtime.InteropServices;

namespace ProjectCarsListener.Packets
{
    /// <summary>
    /// Project CARS UDP telemetry packet (type 0), with the fields the reader reads: tyre
    /// temperatures in Kelvin, air pressures in kPa.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class sTelemetryData
    {
        public byte sPacketType;
        public float sEngineTorque;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreRimTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreLayerTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreCarcassTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sAirPressure;
    }
}
