namespace WoteverCommon.Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Where value lies between min (0) and max (1); clamp keeps the result within 0..1.
        /// </summary>
        public static double Offset(double min, double max, double value, bool clamp)
        {
            var offset = max == min ? 0 : (value - min) / (max - min);
            return clamp ? (offset < 0 ? 0 : offset > 1 ? 1 : offset) : offset;
        }

        public static bool In(this double value, params double[] values) => System.Array.IndexOf(values, value) >= 0;

        /// <summary>
        /// Bounds included.
        /// </summary>
        public static bool Between(this double value, double min, double max) => value >= min && value <= max;

        public static float Clamp(this float value, float min, float max) => value < min ? min : value > max ? max : value;
    }
}
