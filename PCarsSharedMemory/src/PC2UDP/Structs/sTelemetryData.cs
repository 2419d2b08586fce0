using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 car telemetry of the viewed car (type 0). Pedals, damages and wear are bytes
    /// (0..255), brake bias and fuel level 0..1, speed in m/s, pressures in kPa (turbo in Pa);
    /// SelectedGear is -1 in reverse.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sTelemetryData
    {
        public PacketBase sBase;
        public sbyte sViewedParticipantIndex;
        public byte sCarFlags;
        public short sOilTempCelsius;
        public ushort sOilPressureKPa;
        public short sWaterTempCelsius;
        public byte sFuelCapacity;
        public byte sBrake, sThrottle, sClutch, sHandBrake;
        public float sFuelLevel, sSpeed;
        public ushort sRpm, sMaxRpm;
        public sbyte SelectedGear;
        public byte NumGears;
        public byte sBoostAmount;
        public float sBrakeBias;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] sOrientation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sTerrain, sTyreTemp, sTyreWear, sSuspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] sTyreY, sTyreRPS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] sBrakeTempCelsius;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] sTyreTempLeft, sTyreTempCenter, sTyreTempRight, sAirPressure;
        public float sEngineTorque, sTurboBoostPressure;
        public byte sAeroDamage, sEngineDamage;
    }
}
