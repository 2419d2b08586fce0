/*
 * Per-tyre wear plus inner, middle and outer temperature readings as floats.
 */
namespace GSIReader.NascarHeat
{
    public struct TireStatus
    {
        public float Wear;
        public float InnerTemp;
        public float MiddleTemp;
        public float OuterTemp;
    }
}
