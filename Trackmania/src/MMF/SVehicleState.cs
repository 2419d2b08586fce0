/*
 * Mirrors the vehicle block of the shared telemetry: control inputs, engine values, per-wheel
 * contact, slip and damper length, and status flags. Pack = 1 places fields back to back without
 * alignment padding, so the marshalled layout must match the writer byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Trackmania.MMF
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public unsafe struct SVehicleState
    {
        public uint Timestamp;
        public float InputSteer;
        public float InputGasPedal;
        /// <summary>
        /// Without a MarshalAs attribute, each bool marshals as a 4-byte value.
        /// </summary>
        public bool InputIsBraking;
        public bool InputIsHorn;
        public float EngineRpm;
        public int EngineCurGear;
        public float EngineTurboRatio;
        public bool EngineFreeWheeling;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public bool[] WheelsIsGroundContact; // Boolean[4]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public bool[] WheelsIsSliping; // Boolean[4]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelsDamperLen; // Float[4]
        public float WheelsDamperRangeMin;
        public float WheelsDamperRangeMax;
        public float RumbleIntensity;
        public uint SpeedMeter;
        public bool IsInWater;
        public bool IsSparkling;
        public bool IsLightTrails;
        public bool IsLightsOn;
        public bool IsFlying;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] __future__; // char[32]
    }

}
