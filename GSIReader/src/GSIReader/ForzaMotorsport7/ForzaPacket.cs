// Stands in for the game's layout of the common section of its UDP packet (not defined in the
// project): the fields the manager reads, in one packed block.
using System.Runtime.InteropServices;

namespace GSIReader.ForzaMotorsport7
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ForzaPacket
    {
        public int IsRaceOn;
        public float EngineMaxRpm;
        public float CurrentEngineRpm;
        public float Yaw;
        public float Pitch;
        public float Roll;
        public float NormalizedSuspensionTravelFrontLeft;
        public float NormalizedSuspensionTravelFrontRight;
        public float NormalizedSuspensionTravelRearLeft;
        public float NormalizedSuspensionTravelRearRight;
        public float WheelRotationSpeedFrontLeft;
        public float WheelRotationSpeedFrontRight;
        public float WheelRotationSpeedRearLeft;
        public float WheelRotationSpeedRearRight;
        public int WheelOnRumbleStripFrontLeft;
        public int WheelOnRumbleStripFrontRight;
        public int WheelOnRumbleStripRearLeft;
        public int WheelOnRumbleStripRearRight;
        public float WheelInPuddleDepthFrontLeft;
        public float WheelInPuddleDepthFrontRight;
        public float WheelInPuddleDepthRearLeft;
        public float WheelInPuddleDepthRearRight;
        public float TireCombinedSlipFrontLeft;
        public float TireCombinedSlipFrontRight;
        public float TireCombinedSlipRearLeft;
        public float TireCombinedSlipRearRight;
    }
}
