/*
 * Holds one sample of car telemetry for feedback effects. Per-wheel values live in four-element
 * arrays, and the named per-wheel properties read and write straight through to those arrays, so a
 * write to either is seen by both. Most properties carry LogToInflux, the marker attribute
 * declared at the end of this file, and DoNotExpose marks the raw arrays and several car-state
 * values. All arrays are allocated when the object is built. Replacing one through its public
 * setter with a shorter array makes the matching named properties throw IndexOutOfRangeException.
 */
using System;

namespace GameReaderCommon.Feedback
{
    /// <summary>
    /// class describing .. guess what? feedback.
    /// </summary>
    public class FeedbackData
    {
        /// <summary>
        /// The per-wheel index order is 0 front left, 1 front right, 2 rear left, 3 rear right, and
        /// every named wheel property in this class keeps it; for example, FrontRightWheelSlip is
        /// WheelSlip[1].
        /// </summary>
        [LogToInflux]
        public double FrontLeftSuspensionVelocity { get => SuspensionVelocity[0]; set => SuspensionVelocity[0] = value; }
        [LogToInflux]
        public double FrontRightSuspensionVelocity { get => SuspensionVelocity[1]; set => SuspensionVelocity[1] = value; }
        [LogToInflux]
        public double RearLeftSuspensionVelocity { get => SuspensionVelocity[2]; set => SuspensionVelocity[2] = value; }
        [LogToInflux]
        public double RearRightSuspensionVelocity { get => SuspensionVelocity[3]; set => SuspensionVelocity[3] = value; }
        [LogToInflux]
        public double FrontLeftSuspensionPosition { get => SuspensionPosition[0]; set => SuspensionPosition[0] = value; }
        [LogToInflux]
        public double FrontRightSuspensionPosition { get => SuspensionPosition[1]; set => SuspensionPosition[1] = value; }
        [LogToInflux]
        public double RearLeftSuspensionPosition { get => SuspensionPosition[2]; set => SuspensionPosition[2] = value; }
        [LogToInflux]
        public double RearRightSuspensionPosition { get => SuspensionPosition[3]; set => SuspensionPosition[3] = value; }
        /// <summary>
        /// SuspensionPositionMax and SuspensionPositionMin start as nulls, so these getters return
        /// 0 until a value is written; from then on, a stored 0 and an unset slot read the same.
        /// </summary>
        [LogToInflux]
        public double FrontLeftSuspensionPositionMax { get => SuspensionPositionMax[0] ?? 0; set => SuspensionPositionMax[0] = value; }
        [LogToInflux]
        public double FrontRightSuspensionPositionMax { get => SuspensionPositionMax[1] ?? 0; set => SuspensionPositionMax[1] = value; }
        [LogToInflux]
        public double RearLeftSuspensionPositionMax { get => SuspensionPositionMax[2] ?? 0; set => SuspensionPositionMax[2] = value; }
        [LogToInflux]
        public double RearRightSuspensionPositionMax { get => SuspensionPositionMax[3] ?? 0; set => SuspensionPositionMax[3] = value; }
        [LogToInflux]
        public double FrontLeftSuspensionPositionMin { get => SuspensionPositionMin[0] ?? 0; set => SuspensionPositionMin[0] = value; }
        [LogToInflux]
        public double FrontRightSuspensionPositionMin { get => SuspensionPositionMin[1] ?? 0; set => SuspensionPositionMin[1] = value; }
        [LogToInflux]
        public double RearLeftSuspensionPositionMin { get => SuspensionPositionMin[2] ?? 0; set => SuspensionPositionMin[2] = value; }
        [LogToInflux]
        public double RearRightSuspensionPositionMin { get => SuspensionPositionMin[3] ?? 0; set => SuspensionPositionMin[3] = value; }
        [LogToInflux]
        public double FrontLeftWheelSlip { get => WheelSlip[0]; set => WheelSlip[0] = value; }
        [LogToInflux]
        public double FrontRightWheelSlip { get => WheelSlip[1]; set => WheelSlip[1] = value; }
        [LogToInflux]
        public double RearLeftWheelSlip { get => WheelSlip[2]; set => WheelSlip[2] = value; }
        [LogToInflux]
        public double RearRightWheelSlip { get => WheelSlip[3]; set => WheelSlip[3] = value; }
        [LogToInflux]
        public double FrontLeftWheelRPS { get => WheelRPS[0]; set => WheelRPS[0] = value; }
        [LogToInflux]
        public double FrontRightWheelRPS { get => WheelRPS[1]; set => WheelRPS[1] = value; }
        [LogToInflux]
        public double RearLeftWheelRPS { get => WheelRPS[2]; set => WheelRPS[2] = value; }
        [LogToInflux]
        public double RearRightWheelRPS { get => WheelRPS[3]; set => WheelRPS[3] = value; }
        [LogToInflux]
        public double FrontLeftWheelSpeed { get => WheelSpeed[0]; set => WheelSpeed[0] = value; } //Tangential Speed in m/s
        [LogToInflux]
        public double FrontRightWheelSpeed { get => WheelSpeed[1]; set => WheelSpeed[1] = value; }
        [LogToInflux]
        public double RearLeftWheelSpeed { get => WheelSpeed[2]; set => WheelSpeed[2] = value; }
        [LogToInflux]
        public double RearRightWheelSpeed { get => WheelSpeed[3]; set => WheelSpeed[3] = value; }
        [LogToInflux]
        public double FrontLeftWheelRumble { get => WheelRumble[0]; set => WheelRumble[0] = value; }
        [LogToInflux]
        public double FrontRightWheelRumble { get => WheelRumble[1]; set => WheelRumble[1] = value; }
        [LogToInflux]
        public double RearLeftWheelRumble { get => WheelRumble[2]; set => WheelRumble[2] = value; }
        [LogToInflux]
        public double RearRightWheelRumble { get => WheelRumble[3]; set => WheelRumble[3] = value; }
        /// <summary>
        /// Coordinates is stored X, Z, Y: X reads element 0, Y element 2 and Z element 1. So an
        /// array of {10, 20, 30} reads as X 10, Y 30, Z 20, and code that fills the array directly
        /// must follow that order.
        /// </summary>
        [LogToInflux]
        public double CoordinatesX { get => Coordinates[0]; set => Coordinates[0] = value; }
        [LogToInflux]
        public double CoordinatesY { get => Coordinates[2]; set => Coordinates[2] = value; }
        [LogToInflux]
        public double CoordinatesZ { get => Coordinates[1]; set => Coordinates[1] = value; }
        /// <summary>
        /// Stored on its own; nothing here derives it from Coordinates.
        /// </summary>
        [LogToInflux]
        public double CoordinatesZChangePerSecond { get; set; }
        [LogToInflux, DoNotExpose]
        public double Brake { get; set; }
        [LogToInflux, DoNotExpose]
        public double Speed { get; set; }
        [LogToInflux, DoNotExpose]
        public double RPMPercent { get; set; }
        [LogToInflux, DoNotExpose]
        public int Gear { get; set; }
        [LogToInflux, DoNotExpose]
        public double OrientationRoll { get; set; }
        [LogToInflux, DoNotExpose]
        public double OrientationPitch { get; set; }
        [LogToInflux, DoNotExpose]
        public double OrientationYaw { get; set; }
        [LogToInflux, DoNotExpose]
        public double AngularVelocityX { get; set; }
        [LogToInflux, DoNotExpose]
        public double AngularVelocityY { get; set; }
        [LogToInflux, DoNotExpose]
        public double AngularVelocityZ { get; set; }
        [LogToInflux, DoNotExpose]
        public double VelocityX { get; set; }
        [LogToInflux, DoNotExpose]
        public double VelocityY { get; set; }
        [LogToInflux, DoNotExpose]
        public double VelocityZ { get; set; }
        [LogToInflux, DoNotExpose]
        public double OrientationYawChangePerSecond { get; set; }
        [LogToInflux, DoNotExpose]
        public double GearGrinding { get; set; }
        /// <summary>
        /// These are the backing arrays for the named wheel properties above. Each starts as four
        /// zeros, and assigning a new array here replaces the values that all four matching named
        /// properties report.
        /// </summary>
        [DoNotExpose]
        public double[] WheelRPS { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelSlip { get; set; } = new double[4];
        [DoNotExpose]
        public double[] WheelSpeed { get; set; } = new double[4];
        [DoNotExpose]
        public double[] SuspensionVelocity { get; set; } = new double[4];
        [DoNotExpose]
        public double[] SuspensionPosition { get; set; } = new double[4];
        /// <summary>
        /// Nullable, so through the array a wheel with nothing stored differs from one holding 0,
        /// unlike through the named getters.
        /// </summary>
        [DoNotExpose]
        public double?[] SuspensionPositionMin { get; set; } = new double?[4];
        [DoNotExpose]
        public double?[] SuspensionPositionMax { get; set; } = new double?[4];
        [DoNotExpose]
        public bool AmmoShot { get; set; }
        [DoNotExpose]
        public double[] WheelRumble { get; set; } = new double[4];
        /// <summary>
        /// No named property reads WheelInGrassOrGravel or DirectSuspensionFeedback; they are
        /// reached only through the arrays.
        /// </summary>
        [DoNotExpose]
        public bool[] WheelInGrassOrGravel { get; set; } = new bool[4];
        [DoNotExpose]
        public double[] Coordinates { get; set; } = new double[3];
        /// <summary>
        /// Starts at 150 and, unlike the telemetry members around it, carries no attribute.
        /// </summary>
        public double DefaultMaxSpeed { get; set; } = 150;
        [DoNotExpose]
        public double[] DirectSuspensionFeedback { get; set; } = new double[4];
        /// <summary>
        /// The three accelerations are float, unlike the double telemetry values above.
        /// </summary>
        public float VerticalAcceleration { get; set; }

        public float LongitudinalAcceleration { get; set; }

        public float LateralAcceleration { get; set; }

        public int TCActive { get; set; }

        public int ABSActive { get; set; }

        public double SlipAngle { get; set; }

        /// <summary>
        /// The landing forces can be set only inside this assembly, and they stay 0 until that code
        /// sets them.
        /// </summary>
        public double LandingFrontForce { get; internal set; }
        public double LandingRearForce { get; internal set; }
    }

    /// <summary>
    /// An attribute with no members and no AttributeUsage, so it may be applied to any target; it
    /// has no behaviour of its own and only marks properties.
    /// </summary>
    public class LogToInfluxAttribute : Attribute { }
}
