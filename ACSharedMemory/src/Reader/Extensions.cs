namespace ACSharedMemory.Reader
{
    /// <summary>
    /// TC and ABS presets (1-based, 0 when off) and their counts, worked out from the car's luts.
    /// </summary>
    public class Extensions
    {
        public int TCPreset;
        public int TCPresetCount;
        public int ABSPreset;
        public int ABSPresetCount;
    }
}
