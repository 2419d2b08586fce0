/*
 * Static math helpers for telemetry angles. They turn sin/cos pairs into radians, convert between
 * degrees and radians, give signed angle differences and turn quaternions into Euler angles in
 * degrees. They also provide bit-level copysign and signbit on IEEE 754 doubles.
 */
using System;

namespace GameReaderCommon
{
    public class GeometryUtilities
    {
        public struct EulerAngle
        {
            public double Roll;
            public double Pitch;
            public double Yaw;
        }
        public struct Quaternion
        {
            public double X;
            public double Y;
            public double Z;
            public double W;
        }

        /// <summary>
        /// The sign bit of a 64-bit double, and the mask of every other bit.
        /// </summary>
        public const long DBL_SGN_MASK = unchecked((Int64)0x8000000000000000);
        public const long DBL_SGN_CLR_MASK = unchecked((Int64)0x7FFFFFFFFFFFFFFF);

        // converts sin and cos output from physics to an angle in radians
        public static float SinCos2AngleRadian(float SinA, float CosA)
        {
            // A zero cosine is nudged to 1e-7; with sin 1 this gives Atan2(1, 1e-7), just under
            // π/2.
            if (CosA == 0)
                CosA = (float)1e-7;

            return (float)Math.Atan2(SinA, CosA);
        }


        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }


        public static double AnglesDifference(double firstAngle, double secondAngle)
        {
            // The difference from the first angle to the second is wrapped into -180 to 180
            // degrees: going from 350 to 10 gives -340, then adding 360 gives 20.
            double difference = secondAngle - firstAngle;
            while (difference < -180) difference += 360;
            while (difference > 180) difference -= 360;
            return difference;
        }


        public static EulerAngle ToEulerAngle(double X, double Y, double Z, double W)
        {
            return ToEulerAngle(new Quaternion() { W = W, X = X, Y = Y, Z = Z });
        }

        public static EulerAngle ToEulerAngle(Quaternion q)
        {
            EulerAngle ret;
            ret = new EulerAngle();

            double sqw = q.W * q.W;
            double sqx = q.X * q.X;
            double sqy = q.Y * q.Y;
            double sqz = q.Z * q.Z;
            // This is the squared norm, so the quaternion need not be normalised; test is compared
            // against it as a fraction.
            double unit = sqx + sqy + sqz + sqw;
            double test = q.X * q.Y + q.Z * q.W;

            // Near the poles, Atan2 and Asin lose precision, so pitch is pinned to plus or minus
            // 90 degrees and all rotation goes into yaw. Note that these early returns are also in
            // degrees.
            if (test > 0.4999f * unit)
            { // singularity at north pole
                ret.Yaw = RadianToDegree(2f * (float)Math.Atan2(q.X, q.W));
                ret.Pitch = RadianToDegree(Math.PI / 2d);
                ret.Roll = 0;
                return ret;
            }
            if (test < -0.4999f * unit)
            { // singularity at south pole
                ret.Yaw = RadianToDegree(-2f * (float)Math.Atan2(q.X, q.W));
                ret.Pitch = RadianToDegree(-Math.PI / 2d);
                ret.Roll = 0;
                return ret;

            }
            // For the identity quaternion (0, 0, 0, 1), all three Atan2/Asin terms are 0, giving 0
            // degrees each.
            ret.Yaw = (float)Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, sqx - sqy - sqz + sqw);
            ret.Pitch = (float)Math.Asin(2 * test / unit);
            ret.Roll = (float)Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, -sqx + sqy - sqz + sqw);

            // In the general case the float-cast radians are converted to degrees only here.
            return new EulerAngle()
            {
                Yaw = RadianToDegree(ret.Yaw),
                Pitch = RadianToDegree(ret.Pitch),
                Roll = RadianToDegree(ret.Roll)
            };
        }

        public static double copysign(double number1, double number2)
        {
            var signsEquals = signbit(number2) == 1;
            var isnumber1Nan = double.IsNaN(number1);

            // Clears number1's sign bit and ORs in number2's sign, flipped when number1 is NaN;
            // copysign(3, -0.0) gives -3 because signbit(-0.0) is 1.
            Int64 xor = (signsEquals ? DBL_SGN_MASK : 0) ^ (isnumber1Nan ? DBL_SGN_MASK : 0);

            double result = BitConverter.Int64BitsToDouble((BitConverter.DoubleToInt64Bits(number1) & DBL_SGN_CLR_MASK) | xor);
            return result;
        }

        public static int signbit(double number)
        {
            // For NaN the result is inverted: it is 1 when the sign bit is clear.
            if (double.IsNaN(number))
            {
                return (BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0 ? 1 : 0;
            }

            // Otherwise the result is 1 when the sign bit is set, so -0.0 gives 1 and 0.0 gives 0.
            return (BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0 ? 0 : 1;
        }
    }
}
