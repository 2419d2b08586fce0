// Stand-in for the RaceRoom SDK's unit helpers (R3E.Utilities, not served).
namespace R3E
{
    public static class Utilities
    {
        public static float RpsToRpm(float rps) => rps * (60 / (2 * (float)System.Math.PI));

        public static float MpsToKph(float mps) => mps * 3.6f;
    }
}
