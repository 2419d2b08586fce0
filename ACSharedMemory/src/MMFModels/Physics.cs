/*
 * Maps the physics page for the interop marshaller, using declaration order, 4-byte packing and no
 * strings, with every array inline at its SizeConst length. Each field's size moves every field
 * after it. Private fields cannot be dropped or reordered without shifting the public values.
 */
using System.Runtime.InteropServices;

namespace ACSharedMemory.MMFModels
{
    /// <summary>
    /// The game's physics page, in the game's order up to the last value the reader uses; the
    /// private fields only keep the offsets of the values in between.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Physics
    {
        /// <summary>
        /// Byte offsets from here: Gas 4, Brake 8, Fuel 12, Gear 16, Rpms 20, SpeedKmh 28, Velocity
        /// 32.
        /// </summary>
        int packetId;
        public float Gas;
        public float Brake;
        public float Fuel;
        public int Gear;
        public int Rpms;
        float steerAngle;
        public float SpeedKmh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] Velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] AccG;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelSlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelsPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelAngularSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreDirtyLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreCoreTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] CamberRad;
        /// <summary>
        /// The nine 16-byte arrays starting with WheelSlip at 56 end at 200, where Drs starts.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] SuspensionTravel;
        public float Drs;
        public float TC;
        public float Heading;
        public float Pitch;
        public float Roll;
        float cgHeight;
        /// <summary>
        /// Five floats, 20 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public float[] CarDamage;
        /// <summary>
        /// Two ints declared on one line lay out just as two lines would: numberOfTyresOut first,
        /// then pitLimiterOn.
        /// </summary>
        int numberOfTyresOut, pitLimiterOn;
        public float Abs;
        float kersCharge, kersInput;
        int autoShifterOn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] RideHeight;
        public float Turbo;
        float ballast, airDensity;
        public float AirTemp;
        public float RoadTemp;
        /// <summary>
        /// A private ByValArray still needs SizeConst to be marshalled, and its 12 bytes set where
        /// finalFF lands.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] float[] localAngularVel;
        float finalFF, performanceMeter;
        int engineBrake, ersRecoveryLevel;
        public int ErsPowerLevel;
        int ersHeatCharging, ersIsCharging;
        public float KersCurrentKJ;
        public int DrsAvailable;
        int drsEnabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] BrakeTemp;
        public float Clutch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempO;
        int isAIControlled;
        /// <summary>
        /// Each Coordinates array holds four 12-byte structs, 48 bytes apiece.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public Coordinates[] TyreContactPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public Coordinates[] TyreContactNormal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public Coordinates[] TyreContactHeading;
        public float BrakeBias;
    }
}
