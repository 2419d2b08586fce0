// Stands in for the game's UDP packet layout (not defined in the project): the fields the manager
// reads, in one packed block; names are zero-padded ANSI text.
using System.Runtime.InteropServices;

namespace GSIReader.MotoGP18
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct MotoGP18Packet
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Track;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Model;
        public float Speed;
        public float RPM;
        public float MaxRpm;
        public int gear;
        public float Throttle;
        public float BrakeF;
        public float BrakeR;
        public float Clutch;
        /// <summary>
        /// Orientation quaternion: R1 is w, R2 to R4 are x, y, z.
        /// </summary>
        public float R1;
        public float R2;
        public float R3;
        public float R4;
        public float CoordinatesX;
        public float CoordinatesY;
        public float CoordinatesZ;
        public float SuspensionPositionF;
        public float SuspensionPositionR;
        public float WheelSlipF;
        public float WheelSlipR;
        public float BrakeTempF;
        public float BrakeTempR;
        public float LapTime;
        public float LastLapTime;
        public float S1;
        public float S2;
        public float S3;
        public byte Position;
        /// <summary>
        /// 255 before the first lap is completed.
        /// </summary>
        public byte CompletedLaps;
    }
}
