/*
 * GetValue passes newValue through unchanged and ignores latency.
 */
namespace GameReaderCommon
{
    public class NoiseBuster
    {
        public double GetValue(double newValue, double latency)
        {
            return newValue;
        }

        int window_ptr = 0, window_size = 25;
        double[] window = new double[100];
    }
}
