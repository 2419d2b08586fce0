/*
 * Quaternion of four floats, w first, holding the object's rotation.
 */
namespace Trackmania.MMF
{
    public struct Quat
    {
        public float w;
        public float x;
        public float y;
        public float z;
    }

}
