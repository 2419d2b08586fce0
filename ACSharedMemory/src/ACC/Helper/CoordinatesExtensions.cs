/*
 * Copies a Coordinates value into a new float array ordered x, y, z.
 */
using ACSharedMemory.ACC.MMFModels;

namespace ACSharedMemory.ACC.Helper
{
    public static class CoordinatesExtensions
    {
        public static float[] Coordinates(this Coordinates coordinates) => new[] { coordinates.x, coordinates.y, coordinates.z };
    }
}
