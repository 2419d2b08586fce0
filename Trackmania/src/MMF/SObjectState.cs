/*
 * Object pose and motion block: rotation quaternion, translation, velocity and timestamps; the
 * manager reads only Translation, for car coordinates.
 */
namespace Trackmania.MMF
{
    using System.Runtime.InteropServices;
    public unsafe struct SObjectState
    {
        public uint Timestamp;
        public uint DiscontinuityCount;
        public Quat Rotation;
        public Vec3 Translation;
        public Vec3 Velocity;
        public uint LatestStableGroundContactTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] __future__; // char[32]
    }

}
