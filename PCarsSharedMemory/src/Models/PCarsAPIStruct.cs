using System.Runtime.InteropServices;
using ProjectCarsListener.Packets;

namespace PCarsSharedMemory.Models
{
    /// <summary>
    /// The block Project CARS writes to its "$pcars$" shared memory, with the fields the reader
    /// reads, then the last UDP packets the manager attaches to each sample (not written by the
    /// game: whatever the map holds there is replaced). Times are in seconds except
    /// mEventTimeRemaining (ms); speeds in m/s; pedals, fuel level, damages and wear are 0..1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PCarsAPIStruct
    {
        public uint mGameState;
        public uint mSessionState;
        public int mViewedParticipantIndex;
        public int mNumParticipants;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public pCarsAPIParticipantStruct[] mParticipantData;
        public float mThrottle, mBrake, mClutch;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mCarName;
        public uint mLapsInEvent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTrackLocation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTrackVariation;
        public float mTrackLength;
        public float mLastLapTime, mCurrentTime, mCurrentSector1Time, mCurrentSector2Time;
        public float mSessionFastestLapTime, mPersonalFastestLapTime;
        public uint mHighestFlagColour, mPitMode;
        public float mEventTimeRemaining;
        public uint mCarFlags;
        public float mOilTempCelsius, mOilPressureKPa, mWaterTempCelsius, mFuelLevel, mFuelCapacity;
        public float mSpeed, mRPM, mMaxRPM;
        public int mGear, mNumGears;
        public float mBoostAmount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mOrientation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] mTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreY, mTyreRPS, mTyreSlipSpeed, mTyreTemp, mTyreWear, mBrakeDamage, mSuspensionDamage, mBrakeTempCelsius;
        public float mEngineDamage, mAeroDamage;
        public float mAmbientTemperature, mTrackTemperature;

        public sParticipantInfoStringsAdditional LastUDPParticipantInfoAdditionnal;
        public sTelemetryData LastUDPTelemetry;
        public sParticipantInfoStrings LastUPDParticipants;
    }
}
