// Stands in for the rFactor 2 shared-memory layouts (CrewChiefV4.rFactor2_V2.rFactor2Data) of the
// rF2 shared-memory plugin: the buffers and records with only the fields the rFactor 2 reader uses,
// laid out sequentially (the writer and the reader marshal the same layout). The telemetry and
// scoring buffers carry the begin/end update counters that tell a torn read.
using System.Runtime.InteropServices;

namespace CrewChiefV4.rFactor2_V2.rFactor2Data
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Vec3
    {
        public double x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Wheel
    {
        public double mSuspensionDeflection, mRotation, mLongitudinalGroundVel, mBrakeTemp, mPressure, mGripFract, mWear;
        public byte mSurfaceType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] mTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] mTireInnerLayerTemperature;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2VehicleTelemetry
    {
        public int mID;
        public double mElapsedTime;
        public rF2Vec3 mPos, mLocalVel, mLocalAccel, mLocalRot, mLocalRotAccel, mLastImpactPos;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public rF2Vec3[] mOri;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mPhysicsToGraphicsOffset;
        public int mGear, mMaxGears;
        public double mEngineRPM, mEngineMaxRPM, mEngineOilTemp, mEngineWaterTemp, mEngineTorque, mFuel, mFuelCapacity;
        public double mUnfilteredThrottle, mUnfilteredBrake, mUnfilteredClutch, mRearBrakeBias, mTurboBoostPressure;
        public byte mRearFlapLegalStatus, mRearFlapActivated, mSpeedLimiter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] mDentSeverity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public rF2Wheel[] mWheels;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2ScoringInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTrackName;
        public int mSession, mMaxLaps, mNumVehicles;
        public double mCurrentET, mEndET, mLapDist, mAmbientTemp, mTrackTemp;
        public byte mGamePhase, mInRealtime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public sbyte[] mSectorFlag;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2VehicleScoring
    {
        public int mID, mLapsBehindLeader;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mVehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mVehicleClass;
        public short mTotalLaps;
        public sbyte mSector, mFinishStatus;
        public byte mInPits, mIsPlayer, mPlace, mFlag;
        public double mLapDist, mLapStartET, mTimeBehindLeader;
        public double mBestSector1, mBestSector2, mBestLapTime, mLastSector1, mLastSector2, mLastLapTime, mCurSector1, mCurSector2;
        public rF2Vec3 mLocalVel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Telemetry
    {
        public uint mVersionUpdateBegin, mVersionUpdateEnd;
        public int mNumVehicles;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public rF2VehicleTelemetry[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Scoring
    {
        public uint mVersionUpdateBegin, mVersionUpdateEnd;
        public rF2ScoringInfo mScoringInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public rF2VehicleScoring[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2TrackRules
    {
        public int mNumParticipants;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2TrackRulesParticipant
    {
        public int mID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Rules
    {
        public rF2TrackRules mTrackRules;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public rF2TrackRulesParticipant[] mParticipants;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2PhysicsOptions
    {
        public byte mTractionControl, mAntiLockBrakes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Extended
    {
        public rF2PhysicsOptions mPhysics;
    }

    /// <summary>
    /// No field of the force feedback and graphics buffers is read.
    /// </summary>
    public struct rF2ForceFeedback
    {
    }

    /// <summary>
    /// rF2Graphics, like rF2ForceFeedback, has no fields in this stub, unlike the plugin's graphics
    /// and force feedback buffers, which begin with the update counters seen in rF2Telemetry and
    /// then carry their data.
    /// </summary>
    public struct rF2Graphics
    {
    }
}
