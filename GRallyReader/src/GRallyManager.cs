/*
 * Reads live car telemetry from the shared-memory block named Local\gRally_T and exposes it
 * through the GameManagerBase getters, scaling raw values into the units each getter returns. The
 * constructor starts a SharedMemoryReader over the gRally_Telemetry struct. GetNewRawData pulls a
 * snapshot from it, and the getters read fields from NewData.Raw. Running, menu and pause state
 * all come from the mIsOnTrack field. Getters tagged NotAvailable return fixed placeholder values
 * instead of reading the struct.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GameReaderCommon;
using Feedback = GameReaderCommon.Feedback;

namespace GRallyReader
{
    /// <summary>
    /// Binds the base manager to the gRally_Telemetry layout. Every non-placeholder getter here
    /// reads one or more fields of the current snapshot, so a field's meaning depends on its
    /// position in that struct.
    /// </summary>
    public class GRallyManager : GameManagerBase<gRally_Telemetry, SharedMemoryReader<gRally_Telemetry>>
    {
        /// <summary>
        /// Overwritten on every IsGameRunning call while the reader is running; it is not read
        /// anywhere else shown here.
        /// </summary>
        gRally_Telemetry lastdata;

        /// <summary>
        /// Raw input is multiplied by 100, so 0.25 becomes 25.
        /// </summary>
        protected override double GD_Handbrake()
            => NewData.Raw.mHandBrake * 100;

        /// <summary>
        /// The float is truncated toward zero by the cast, so 6.0 gives 6 and 5.9 would give 5.
        /// </summary>
        protected override int GD_MaxGears()
            => (int)NewData.Raw.mMaxGear;

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        [NotAvailable]
        protected override int GD_Flag_Green() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        public GRallyManager()
        {
            // The reader must be started here so that IsGameRunning can find it running on the
            // first poll; Exit is the matching stop.
            datareader = new SharedMemoryReader<gRally_Telemetry>(@"Local\gRally_T");

            datareader.Start();
        }
        public override void Exit()
            => datareader.Stop();

        /// <summary>
        /// Pitch arrives in radians and is converted to degrees without a sign change: 0.1 rad
        /// gives about 5.73.
        /// </summary>
        public override double GD_OrientationPitch()
            => GeometryUtilities.RadianToDegree(NewData.Raw.mPitch);

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

        /// <summary>
        /// Roll is the only orientation value whose sign is flipped, so 0.1 rad is reported as
        /// about -5.73 degrees.
        /// </summary>
        public override double GD_OrientationRoll()
            => -GeometryUtilities.RadianToDegree(NewData.Raw.mRoll);

        public override double GD_OrientationYaw()
            => GeometryUtilities.RadianToDegree(NewData.Raw.mYaw);

        /// <summary>
        /// Only brake, gear, RPM, speed and yaw/pitch/roll are flagged as available for feedback;
        /// the wheel-level and suspension channels are off.
        /// </summary>
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities() => new Feedback.FeedbackCapabilities()
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = false,
            Speed = true,
            SuspensionVelocity = false,
            WheelsSlip = false,
            WheelsRPS = false,
            WheelsSpeed = false,
            YawPitchRoll = true
        };

        protected override Feedback.FeedbackData GD_FeedbackData() => new Feedback.FeedbackData()
        {
            DefaultMaxSpeed = 90
        };

        /// <summary>
        /// The sample must allocate the four wheel entries and their tread temperatures, because the
        /// tyre getters index them directly and would fail on a null array.
        /// </summary>
        public override gRally_Telemetry GetDataSample()
             => new gRally_Telemetry()
             {
                 mWheel = Enumerable.Range(0, 4).Select(i => new InfoWheel { mTreadTemperature = new float[3] }).ToArray()
             };

        /// <summary>
        /// Always true, so whether the car counts as racing is left to the running, menu and pause
        /// checks below.
        /// </summary>
        public override bool IsGameInRace()
            => true;

        #region NotAvailable

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        protected override double GD_AirTemperature()
            => NewData.Raw.mAmbientTemp;

        [NotAvailable]
        protected override TimeSpan GD_AllTimeBest()
            => TimeSpan.Zero;

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
            => TimeSpan.Zero;

        /// <summary>
        /// Same ×100 scaling as throttle and clutch, so 0.8 becomes 80.
        /// </summary>
        protected override double GD_Brake()
            => NewData.Raw.mBrake * 100;

        /// <summary>
        /// Only the front bias is used, scaled by 100 (0.55 gives 55); the result is never null
        /// here despite the nullable type.
        /// </summary>
        protected override double? GD_BrakeBias()
            => NewData.Raw.mFrontBrakeBias * 100;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight() => 0;

        /// <summary>
        /// A new array is built on each call, ordered X, Y, Z from the centre-of-gravity fields.
        /// </summary>
        protected override double[] GD_CarCoordinates()
             => new double[]
                    {
                        NewData.Raw.mCogX,
                        NewData.Raw.mCogY,
                        NewData.Raw.mCogZ
                    };

        [NotAvailable]
        protected override double GD_CarDamage1() => 0;

        [NotAvailable]
        protected override double GD_CarDamage2() => 0;

        [NotAvailable]
        protected override double GD_CarDamage3() => 0;

        [NotAvailable]
        protected override double GD_CarDamage4() => 0;

        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        [NotAvailable]
        protected override string GD_CarModel() => null;

        protected override double GD_Clutch()
            => NewData.Raw.mClutch * 100;

        /// <summary>
        /// A stage counts as a single lap, so this is 1 once mStageDone is positive and 0 before
        /// that.
        /// </summary>
        protected override int GD_CompletedLaps()
            => NewData.Raw.mStageDone > 0 ? 1 : 0;

        /// <summary>
        /// Elapsed seconds become the lap time, so 83.5 yields 1 minute 23.5 seconds.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
            => TimeSpan.FromSeconds(NewData.Raw.mTimeElapsed);

        /// <summary>
        /// The raw sector is zero-based with -1 as a special value: 0 maps to 1 and 1 maps to 2,
        /// while -1 maps to 3.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
            => NewData.Raw.mCurSector != -1 ? (int)NewData.Raw.mCurSector + 1 : 3;

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
            => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
            => null;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0;

        [NotAvailable]
        protected override int GD_Flag_Black() => 0;

        [NotAvailable]
        protected override int GD_Flag_Blue() => 0;

        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;

        [NotAvailable]
        protected override int GD_Flag_White() => 0;

        [NotAvailable]
        protected override int GD_Flag_Yellow() => 0;

        [NotAvailable]
        protected override double GD_Fuel() => 0;

        /// <summary>
        /// Only 0 and -1 get letters; every other value, including any other negative, is printed
        /// as a number, so 3 gives "3" and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            else if (gear == -1)
                return "R";
            else
                return gear.ToString();
        }

        /// <summary>
        /// The float gear is truncated to int before formatting, so -1.0 gives "R".
        /// </summary>
        protected override string GD_Gear()
            => GetGear((int)NewData.Raw.mGear);

        [NotAvailable]
        protected override int GD_IsInPit() => 0;

        [NotAvailable]
        protected override int GD_IsInPitLane() => 0;

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
            => TimeSpan.Zero;

        [NotAvailable]
        protected override double GD_MaxFuel() => 0;

        protected override double GD_MaxRpm()
            => NewData.Raw.mMaxEngineRPM;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        [NotAvailable]
        protected override double GD_OilPressure() => 0;

        [NotAvailable]
        protected override double GD_OilTemperature() => 0;

        [NotAvailable]
        protected override int GD_PitLimiterOn() => 0;

        [NotAvailable]
        protected override int GD_Position() => 0;

        protected override double GD_RoadTemperature()
            => NewData.Raw.mTrackTemp;

        protected override double GD_Rpms()
            => NewData.Raw.mEngineRPM;

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
            => null;

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
            => TimeSpan.Zero;

        [NotAvailable]
        protected override string GD_SessionTypeName()
            => "";

        /// <summary>
        /// Speed is multiplied by 3.6, the metres-per-second to km/h factor, so 25 becomes 90.
        /// </summary>
        protected override double GD_SpeedKmh()
            => NewData.Raw.mCarSpeed * 3.6;

        [NotAvailable]
        protected override int GD_TCActive() => 0;

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override double GD_Throttle()
            => NewData.Raw.mThrottle * 100;

        protected override int GD_TotalLaps()
            => 0;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        protected override double GD_TrackLength()
            => NewData.Raw.mTrackSize;

        [NotAvailable]
        protected override string GD_TrackName() => null;

        [NotAvailable]
        protected override double GD_Turbo() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// Wheel slots are 0 front-left, 1 front-right, 2 rear-left, 3 rear-right throughout.
        /// Pressure is scaled by 14.51, so 2.0 reads as 29.02.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
            => NewData.Raw.mWheel[0].mPressure * 14.51;

        protected override double GD_TyrePressureFrontRight()
            => NewData.Raw.mWheel[1].mPressure * 14.51;

        protected override double GD_TyrePressureRearLeft()
            => NewData.Raw.mWheel[2].mPressure * 14.51;

        protected override double GD_TyrePressureRearRight()
            => NewData.Raw.mWheel[3].mPressure * 14.51;

        /// <summary>
        /// The single per-tyre temperature is the core value, not an average of the three tread
        /// readings.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
            => NewData.Raw.mWheel[0].mCoreTemperature;

        /// <summary>
        /// Tread slot 2 is reported as inner, 1 as middle and 0 as outer. The same mapping is used
        /// for all four wheels.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
            => NewData.Raw.mWheel[0].mTreadTemperature[2];

        protected override double GD_TyreTemperatureFrontLeftMiddle()
            => NewData.Raw.mWheel[0].mTreadTemperature[1];

        protected override double GD_TyreTemperatureFrontLeftOuter()
            => NewData.Raw.mWheel[0].mTreadTemperature[0];

        protected override double GD_TyreTemperatureFrontRight()
            => NewData.Raw.mWheel[1].mCoreTemperature;

        protected override double GD_TyreTemperatureFrontRightInner()
            => NewData.Raw.mWheel[1].mTreadTemperature[2];

        protected override double GD_TyreTemperatureFrontRightMiddle()
            => NewData.Raw.mWheel[1].mTreadTemperature[1];

        protected override double GD_TyreTemperatureFrontRightOuter()
            => NewData.Raw.mWheel[1].mTreadTemperature[0];

        protected override double GD_TyreTemperatureRearLeft()
            => NewData.Raw.mWheel[2].mCoreTemperature;

        protected override double GD_TyreTemperatureRearLeftInner()
            => NewData.Raw.mWheel[2].mTreadTemperature[2];

        protected override double GD_TyreTemperatureRearLeftMiddle()
            => NewData.Raw.mWheel[2].mTreadTemperature[1];

        protected override double GD_TyreTemperatureRearLeftOuter()
            => NewData.Raw.mWheel[2].mTreadTemperature[0];

        protected override double GD_TyreTemperatureRearRight()
            => NewData.Raw.mWheel[3].mCoreTemperature;

        protected override double GD_TyreTemperatureRearRightInner()
            => NewData.Raw.mWheel[3].mTreadTemperature[2];

        protected override double GD_TyreTemperatureRearRightMiddle()
            => NewData.Raw.mWheel[3].mTreadTemperature[1];

        protected override double GD_TyreTemperatureRearRightOuter()
            => NewData.Raw.mWheel[3].mTreadTemperature[0];

        /// <summary>
        /// The tyre wear placeholders return 100, unlike the other placeholders here, which return
        /// 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreWearFrontLeft() => 100;

        [NotAvailable]
        protected override double GD_TyreWearFrontRight() => 100;

        [NotAvailable]
        protected override double GD_TyreWearRearLeft() => 100;

        [NotAvailable]
        protected override double GD_TyreWearRearRight() => 100;

        [NotAvailable]
        protected override double GD_WaterTemperature() => 0;
        #endregion

        /// <summary>
        /// Returns a fresh snapshot from the reader; the getters above see it through NewData.Raw.
        /// </summary>
        protected override gRally_Telemetry GetNewRawData()
            => datareader.Data();

        /// <summary>
        /// Uses the same test as IsGamePaused, so whenever the car is off track the game reads as
        /// both in menus and paused.
        /// </summary>
        protected override bool IsGameInMenus()
            => NewData.Raw.mIsOnTrack == 0;

        protected override bool IsGamePaused()
            => NewData.Raw.mIsOnTrack == 0;

        /// <summary>
        /// Reports running only when the reader is active and the snapshot just read has mIsOnTrack
        /// above zero. Otherwise it returns false without reading.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (datareader.IsRunning)
            {
                lastdata = datareader.Data();
                return lastdata.mIsOnTrack > 0;
            }

            return false;
        }

        /// <summary>
        /// Nothing is derived ahead of the getters, which each read raw fields directly.
        /// </summary>
        protected override void PreParseData()
        {
        }
    }

    /// <summary>
    /// Its field order and types set the byte offsets when the struct is marshalled, so reordering
    /// fields shifts every value read after the change.
    /// </summary>
    public struct InfoWheel
    {
        public float mPressure;
        /// <summary>
        /// Marshalled as an inline block of exactly three floats; a wheel created with new in
        /// managed code still has a null array until one is assigned.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mTreadTemperature;
        public float mCoreTemperature;
        public float mWetRate;
    };

    /// <summary>
    /// As a C# struct it uses sequential layout by default. Fields are read in declaration order
    /// from the shared block, and inserting, removing or retyping a field moves every field that
    /// follows.
    /// </summary>
    public struct gRally_Telemetry
    {
        public float mYaw;
        public float mPitch;
        public float mRoll;

        public float mLongAccel;
        public float mLatAccel;
        public float mVertAccel;

        public float mVelocityX;
        public float mVelocityY;
        public float mVelocityZ;

        public float mYawRate;
        public float mPitchRate;
        public float mRollRate;

        public float mEngineRPM;
        public float mCarSpeed;
        public float mGear;
        public float mRedLine;
        public float mMaxEngineRPM;
        public float mMaxGear;

        public float mFrontBrakeBias;
        public float mRearBrakeBias;

        public float mCogX;
        public float mCogY;
        public float mCogZ;

        /// <summary>
        /// Four wheel entries are laid out inline; the tyre getters index slots 0 to 3 directly.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public InfoWheel[] mWheel;

        public float mThrottle;
        public float mBrake;
        public float mHandBrake;
        public float mClutch;
        public float mSteer;

        public float mAmbientTemp;
        public float mTrackTemp;

        public float mWetRate;
        public float mCloudCoverage;
        public float mTrackSize;
        public float mDistDone;
        public float mCountdown;

        public float mHeadLights;
        /// <summary>
        /// Stored as a float and only compared with zero: 0 means off track and any positive value
        /// means on track.
        /// </summary>
        public float mIsOnTrack;
        public float mTimeElapsed;
        /// <summary>
        /// Holds the zero-based sector as a float, or -1, which GD_CurrentSectorIndex reports as
        /// sector 3.
        /// </summary>
        public float mCurSector;
        public float mStageDone;
    };
}
