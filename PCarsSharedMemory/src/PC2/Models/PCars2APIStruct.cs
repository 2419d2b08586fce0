/*
 * Read from shared memory by sequential layout: the marshaller maps fields in declaration order,
 * so adding, removing or reordering a field moves every later value, and each SizeConst fixes how
 * many bytes an array or string takes.
 */
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2.Models
{
    /// <summary>
    /// The block Project CARS 2/3 and Automobilista 2 write to the "$pcars2$" shared memory, with
    /// the fields the reader reads or sizes. Times are in seconds, speeds in m/s; pedals, fuel
    /// level, brake bias, damages and wear are 0..1; layer temperatures in Kelvin, pressures in kPa
    /// (turbo in Pa).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PCars2APIStruct
    {
        /// <summary>
        /// Game and session states are raw codes; the PC2 enums name only some of their values.
        /// </summary>
        public uint mGameState;
        public uint mSessionState;
        /// <summary>
        /// The participant array always marshals 64 slots, whatever the participant count says.
        /// </summary>
        public int mViewedParticipantIndex;
        public int mNumParticipants;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public pCarsAPIParticipantStruct[] mParticipantData;
        public float mThrottle, mBrake, mClutch, mHandBrake;
        /// <summary>
        /// Each text field takes a fixed 64-byte buffer (ANSI, the default character set) and is
        /// read up to its first zero byte.
        /// </summary>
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
        public float mBoostAmount, mEngineTorque, mTurboBoostPressure, mBrakeBias;
        public float mEngineDamage, mAeroDamage;
        public float mAmbientTemperature, mTrackTemperature;
        /// <summary>
        /// Each array under this attribute holds exactly three values.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mOrientation, mLocalVelocity, mWorldVelocity, mAngularVelocity, mLocalAcceleration, mWorldAcceleration, mExtentsCentre;
        /// <summary>
        /// Four values each, one per wheel, as for the float arrays below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] mTyreFlags, mTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreY, mTyreRPS, mTyreSlipSpeed, mTyreTemp, mTyreGrip, mTyreHeightAboveGround, mTyreLateralStiffness, mTyreWear,
            mBrakeDamage, mSuspensionDamage, mBrakeTempCelsius, mTyreTreadTemp, mTyreLayerTemp, mTyreCarcassTemp, mTyreRimTemp,
            mTyreInternalAirTemp, mWheelLocalPositionY, mSuspensionTravel, mSuspensionVelocity, mAirPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PCarsTyreCompoundStruct[] mTyreCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] mWings;
        /// <summary>
        /// Sixty-four names each, one per participant slot, every one a 64-byte text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsStringStruct[] mCarNames, mCarClassNames;
        /// <summary>
        /// Timings in seconds with 64 slots each, like the participant array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mFastestLapTimes, mLastLapTimes, mFastestSector1Times, mFastestSector2Times, mFastestSector3Times;
        /// <summary>
        /// Pit modes kept as raw uint codes, 64 slots.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mPitModes;
    }
}
