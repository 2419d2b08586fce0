/*
 * Three floats, x then y then z, 12 bytes in all.
 */
namespace ACSharedMemory.MMFModels
{
    public struct Coordinates
    {
        public float x;
        public float y;
        public float z;
    }
}
