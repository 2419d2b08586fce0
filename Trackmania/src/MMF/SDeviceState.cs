/*
 * Device orientation block: Euler angles, which the manager wraps into pitch, roll and yaw
 * degrees, plus centered yaw and altitude.
 */
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{
    public unsafe struct SDeviceState
    {
        public Vec3 Euler;
        public float CenteredYaw;
        public float CenteredAltitude;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] __future__; // char[32]
    }

}
