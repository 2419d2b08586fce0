/*
 * Three floats laid out x, y, z, taking 12 bytes as the pages hold them.
 */
namespace ACSharedMemory.ACC.MMFModels
{
    public struct Coordinates
    {
        public float x;
        public float y;
        public float z;
    }
}
