/*
 * Three-float vector used for translation, velocity and Euler angles.
 */
namespace Trackmania.MMF
{
    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
    }

}
