namespace PCarsSharedMemory.PC2.Enums
{
    /// <summary>
    /// The surface under a wheel; the reader tells rumble from the names.
    /// </summary>
    public enum eTerrain
    {
        TERRAIN_ROAD = 0,
        TERRAIN_RUMBLE_STRIPS = 1,
        TERRAIN_GRASS = 2,
        TERRAIN_GRAVEL = 3,
    }
}
