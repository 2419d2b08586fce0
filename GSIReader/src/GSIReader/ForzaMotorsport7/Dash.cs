// Stands in for the game's layout of the dashboard section of its UDP packet (not defined in the
// project): the fields the manager reads, in one packed block.
using System.Runtime.InteropServices;

namespace GSIReader.ForzaMotorsport7
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Dash
    {
        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float Speed;
        public float Torque;
        public float TireTempFrontLeft;
        public float TireTempFrontRight;
        public float TireTempRearLeft;
        public float TireTempRearRight;
        public float Fuel;
        public float BestLap;
        public float LastLap;
        public float CurrentLap;
        public ushort LapNumber;
        public byte RacePosition;
        public byte Accel;
        public byte Brake;
        public byte Clutch;
        public byte HandBrake;
        public byte Gear;
    }
}
