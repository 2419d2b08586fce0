using System.Runtime.InteropServices;

namespace RfactorReader.AMS
{
    /// <summary>
    /// One wheel of the plugin's block; temperatures in Kelvin, outer to inner on the left side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfWheel
    {
        public float rotation, suspensionDeflection, rideHeight, brakeTemp, pressure, gripFract, wear;
        public byte surfaceType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] temperature;
    }
}
