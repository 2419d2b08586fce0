/*
 * Reads kart telemetry from a named shared-memory block and exposes it through the game manager
 * base's GD_ accessors. The constructor creates and starts a SharedMemoryReader typed on
 * SProxyData_t. GetNewRawData pulls each new snapshot from it, and the accessors read fields of
 * base.NewData.Raw, rescaling or negating some of them. Exit stops the reader. The structs after
 * the manager describe the marshalled layout of that block. Their field order and every SizeConst
 * length fix where each later field is read from, so changing one shifts everything after it.
 */
using GameReaderCommon;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace QuateRel.Models.KRP {
    /// <summary>
    /// The attribute gives the install package path for this game plugin as a relative path with
    /// escaped backslashes.
    /// </summary>
    [GameReaderCommon.GamePakInstallManager("_Addons\\GamePlugins\\KartRacingPro\\install.pak")]
    public class KRPManager : GameReaderCommon.GameManagerBase<SProxyData_t, GameReaderCommon.SharedMemoryReader<SProxyData_t>> {
        /// <summary>
        /// Members tagged NotAvailable return a fixed value (0, 1, null, an empty string or
        /// TimeSpan.Zero) and never read the proxy data.
        /// </summary>
        [GameReaderCommon.NotAvailable] protected override double GD_Handbrake() => 0;

        /// <summary>
        /// Maps 0 to "N" and -1 to "R", and formats every other value as a decimal string. For
        /// example 3 gives "3", and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear) {
            return (gear == 0) ? "N" : ((gear == -1) ? "R" : gear.ToString());
        }

        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Orange() => 0;
        /// <summary>
        /// The gear count comes from the event block, so it only changes when that block changes. A
        /// value of 0 also changes how GD_Gear reports the gear.
        /// </summary>
        protected override int GD_MaxGears() => base.NewData.Raw.m_sEvent.m_iNumberOfGears;
        [GameReaderCommon.NotAvailable] public override int GD_TurnIndicatorLeft() => 0;
        [GameReaderCommon.NotAvailable] public override int GD_TurnIndicatorRight() => 0;

        /// <summary>
        /// The reader is created and started during construction, so IsGameRunning follows the
        /// reader's state from the moment the manager exists.
        /// </summary>
        public KRPManager() {
            // The "Local\\" prefix puts the mapping name in the Windows session-local namespace,
            // and the name must match the one the writer uses.
            this.datareader = new GameReaderCommon.SharedMemoryReader<SProxyData_t>("Local\\SH_KRPProxyObject");
            this.datareader.Start();
        }

        [GameReaderCommon.NotAvailable] protected override Nullable<int> GD_EngineMap() => null;

        /// <summary>
        /// Stops the reader started in the constructor.
        /// </summary>
        public override void Exit() => this.datareader.Stop();
        /// <summary>
        /// Allocates m_sSplit with four entries to match its SizeConst of 4. The arrays inside the
        /// nested structs are left null in this sample.
        /// </summary>
        public override SProxyData_t GetDataSample() => new SProxyData_t() { m_sSplit = new SPluginsKartSplit_t[4] };

        /// <summary>
        /// Any positive m_iState counts as in race, so state 1 is both in race and paused (see
        /// IsGamePaused). A state of 0 or below counts as not in race.
        /// </summary>
        public override bool IsGameInRace() => base.NewData.Raw.m_iState > 0;
        protected override SProxyData_t GetNewRawData() => this.datareader.Data();
        /// <summary>
        /// Multiplying by 3.6 turns metres per second into km/h, so a speedometer value of 10
        /// reports 36.
        /// </summary>
        protected override double GD_SpeedKmh() => base.NewData.Raw.m_sData.m_fSpeedometer * 3.6;
        /// <summary>
        /// When the event reports zero gears, the gear shows as "1" whatever m_iGear holds.
        /// Otherwise GetGear formats m_iGear, so 0 gives "N".
        /// </summary>
        protected override string GD_Gear() => (base.NewData.Raw.m_sEvent.m_iNumberOfGears == 0 ) ? "1" : GetGear(base.NewData.Raw.m_sData.m_iGear);
        protected override double GD_Rpms() => base.NewData.Raw.m_sData.m_iRPM;
        protected override double GD_MaxRpm() => base.NewData.Raw.m_sEvent.m_iMaxRPM;
        /// <summary>
        /// Menus are never reported. In-race and paused state come only from m_iState.
        /// </summary>
        protected override bool IsGameInMenus() => false;
        protected override bool IsGamePaused() => base.NewData.Raw.m_iState == 1;
        /// <summary>
        /// Running depends on the reader's state, not on m_iState, so the game can count as running
        /// while not in race.
        /// </summary>
        protected override bool IsGameRunning() => this.datareader.IsRunning;
        protected override void PreParseData() { }
        [GameReaderCommon.NotAvailable] protected override int GD_ABSActive() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_ABSLevel() => 0;
        protected override double GD_AirTemperature() => base.NewData.Raw.m_sSession.m_fAirTemperature;
        [GameReaderCommon.NotAvailable] protected override TimeSpan GD_AllTimeBest() => TimeSpan.Zero;
        /// <summary>
        /// The float best-lap field is read as milliseconds, unlike the current lap time, which is
        /// read as seconds.
        /// </summary>
        protected override TimeSpan GD_BestLapTime() => base.TimeSpanFromMilliseconds(base.NewData.Raw.m_bestLapTime);
        /// <summary>
        /// Brake input is multiplied by 100, so an input of 0.5 reports 50. Clutch and throttle are
        /// scaled the same way.
        /// </summary>
        protected override double GD_Brake() => base.NewData.Raw.m_sData.m_fInputBrake * 100;
        [GameReaderCommon.NotAvailable] protected override Nullable<double> GD_BrakeBias() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_BrakeTemperatureFrontLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_BrakeTemperatureFrontRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_BrakeTemperatureRearLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_BrakeTemperatureRearRight() => 0;
        /// <summary>
        /// X is passed through while Y and Z are negated, so a position of (1, 2, 3) reports (1,
        /// -2, -3).
        /// </summary>
        protected override double[] GD_CarCoordinates() => new double[] { base.NewData.Raw.m_sData.m_fPosX, -base.NewData.Raw.m_sData.m_fPosY, -base.NewData.Raw.m_sData.m_fPosZ };
        [GameReaderCommon.NotAvailable] protected override double GD_CarDamage1() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_CarDamage2() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_CarDamage3() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_CarDamage4() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_CarDamage5() => 0;
        /// <summary>
        /// Keeps the characters before the first NUL and then trims whitespace. If there is no NUL,
        /// all 100 characters are used.
        /// </summary>
        protected override string GD_CarModel() => new string(base.NewData.Raw.m_sEvent.m_szKartName.TakeWhile(i => i != '\0').ToArray()).Trim();
        protected override double GD_Clutch() => base.NewData.Raw.m_sData.m_fInputClutch * 100;
        /// <summary>
        /// Subtracts one from the lap number, so lap 1 reports 0 completed laps.
        /// </summary>
        protected override int GD_CompletedLaps() => base.NewData.Raw.m_sLap.m_iLapNum - 1;
        /// <summary>
        /// The current lap time is read as seconds. The second argument is passed as null.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => base.TimeSpanFromSeconds(base.NewData.Raw.m_fCurLapTime, null);
        /// <summary>
        /// Adds one to the split index, so m_iSplit 0 reports sector 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => base.NewData.Raw.m_iSplit + 1;
        [GameReaderCommon.NotAvailable] protected override Nullable<double> GD_DeltaToAllTimeBest() => null;
        [GameReaderCommon.NotAvailable] protected override Nullable<double> GD_DeltaToSessionBest() => null;
        [GameReaderCommon.NotAvailable] protected override int GD_DRSAvailable() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_DRSEnabled() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_EngineTorque() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Black() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Blue() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Checkered() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_White() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Yellow() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_Flag_Green() => 0;
        /// <summary>
        /// Fuel is passed through unscaled. GD_MaxFuel reads the event block's m_fMaxFuel for the
        /// capacity.
        /// </summary>
        protected override double GD_Fuel() => base.NewData.Raw.m_sData.m_fFuel;
        [GameReaderCommon.NotAvailable] protected override int GD_IsInPit() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_IsInPitLane() => 0;
        /// <summary>
        /// Like the best lap, the last lap float is read as milliseconds.
        /// </summary>
        protected override TimeSpan GD_LastLapTime() => base.TimeSpanFromMilliseconds(base.NewData.Raw.m_lastLapTime);
        protected override double GD_MaxFuel() => base.NewData.Raw.m_sEvent.m_fMaxFuel;
        [GameReaderCommon.NotAvailable] protected override double GD_MaxTurbo() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_OilPressure() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_OilTemperature() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_PitLimiterOn() => 0;
        /// <summary>
        /// Always reports position 1, even though m_sLap carries an m_iPos field.
        /// </summary>
        [GameReaderCommon.NotAvailable] protected override int GD_Position() => 1;
        protected override double GD_RoadTemperature() => base.NewData.Raw.m_sSession.m_fTrackTemperature;
        [GameReaderCommon.NotAvailable] protected override Nullable<TimeSpan> GD_Sector2Time() => null;
        [GameReaderCommon.NotAvailable] protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;
        [GameReaderCommon.NotAvailable] protected override string GD_SessionTypeName() => "";
        [GameReaderCommon.NotAvailable] protected override int GD_TCActive() => 0;
        [GameReaderCommon.NotAvailable] protected override int GD_TCLevel() => 0;
        protected override double GD_Throttle() => base.NewData.Raw.m_sData.m_fInputThrottle * 100;
        [GameReaderCommon.NotAvailable] protected override int GD_TotalLaps() => 0;
        [GameReaderCommon.NotAvailable] protected override string GD_TrackConfig() => null;
        protected override double GD_TrackLength() => base.NewData.Raw.m_sEvent.m_fTrackLength;
        /// <summary>
        /// Decodes the track name the same way GD_CarModel decodes the kart name.
        /// </summary>
        protected override string GD_TrackName() => new string(base.NewData.Raw.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray()).Trim();
        [GameReaderCommon.NotAvailable] protected override double GD_Turbo() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreDirtFrontLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreDirtFrontRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreDirtRearLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreDirtRearRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyrePressureFrontLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyrePressureFrontRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyrePressureRearLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyrePressureRearRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontLeftInner() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontLeftMiddle() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontLeftOuter() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontRightInner() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontRightMiddle() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureFrontRightOuter() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearLeftInner() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearLeftMiddle() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearLeftOuter() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearRightInner() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearRightMiddle() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreTemperatureRearRightOuter() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreWearFrontLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreWearFrontRight() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreWearRearLeft() => 0;
        [GameReaderCommon.NotAvailable] protected override double GD_TyreWearRearRight() => 0;
        protected override double GD_WaterTemperature() => base.NewData.Raw.m_sData.m_fWaterTemperature;

        /// <summary>
        /// The orientation accessors read through data.GameNewData rather than base.NewData, and
        /// all three negate the raw angle. A pitch of 0.1 reports -0.1.
        /// </summary>
        public override double GD_OrientationPitch() => -data.GameNewData.Raw.m_sData.m_fPitch;
        public override double GD_OrientationRoll() => -data.GameNewData.Raw.m_sData.m_fRoll;
        public override double GD_OrientationYaw() => -data.GameNewData.Raw.m_sData.m_fYaw;

        /// <summary>
        /// Declares the six feedback channels this manager supplies: brake, gear, yaw/pitch/roll,
        /// RPM, speed and coordinates.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities() => new GameReaderCommon.Feedback.FeedbackCapabilities() {
            Brake = true,
            Gear = true,
            YawPitchRoll = true,
            RPM = true,
            Speed = true,
            Coordinates = true
        };

        /// <summary>
        /// Supplies only a default maximum speed of 80 and leaves the other feedback fields at
        /// their defaults.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData() => new GameReaderCommon.Feedback.FeedbackData { DefaultMaxSpeed = 80 };
    }

    /// <summary>
    /// Holds the per-frame kart values. The speedometer, input, position and orientation fields are
    /// read by the manager's accessors, and the remaining fields are only carried in the layout.
    /// </summary>
    public struct SPluginsKartData_t {
        public int m_iRPM;
        public float m_fCylinderHeadTemperature;
        public float m_fWaterTemperature;
        public int m_iGear;
        public float m_fFuel;
        public float m_fSpeedometer;
        public float m_fPosX;
        public float m_fPosY;
        public float m_fPosZ;
        public float m_fVelocityX;
        public float m_fVelocityY;
        public float m_fVelocityZ;
        public float m_fAccelerationX;
        public float m_fAccelerationY;
        public float m_fAccelerationZ;
        /// <summary>
        /// Marshalled as exactly three Vector entries, each three floats wide.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public Vector[] m_aafRot;
        public float m_fYaw;
        public float m_fPitch;
        public float m_fRoll;
        public float m_fYawVelocity;
        public float m_fPitchVelocity;
        public float m_fRollVelocity;
        public float m_fInputSteer;
        public float m_fInputThrottle;
        public float m_fInputBrake;
        public float m_fInputFrontBrakes;
        public float m_fInputClutch;
        /// <summary>
        /// Both wheel arrays are marshalled as four entries, so each takes four elements of space
        /// in the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_afWheelSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] m_aiWheelMaterial;
        public float m_fSteerTorque;
    }

    /// <summary>
    /// Holds the event description. Each name field is a fixed 100-element char array that may be
    /// NUL-padded, which is why the manager cuts the name at the first NUL.
    /// </summary>
    public struct SPluginsKartEvent_t {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szKartID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szKartName;
        public int m_iDriveType;
        /// <summary>
        /// Zero here makes GD_Gear report "1" whatever the gear field says.
        /// </summary>
        public int m_iNumberOfGears;
        public int m_iMaxRPM;
        public int m_iLimiter;
        public int m_iShiftRPM;
        public int m_iEngineCooling;
        public float m_fEngineOptTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] m_afEngineTemperatureAlarm;
        public float m_fMaxFuel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szCategory;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szDash;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szTrackID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szTrackName;
        public float m_fTrackLength;
        public int m_iType;
    }

    /// <summary>
    /// m_iLapNum drives GD_CompletedLaps. The lap times the manager reports come from the float
    /// fields of SProxyData_t, not from m_iLapTime.
    /// </summary>
    public struct SPluginsKartLap_t {
        public int m_iLapNum;
        public int m_iInvalid;
        public int m_iLapTime;
        public int m_iPos;
    }

    /// <summary>
    /// The air and track temperatures here are the ones the manager reports, not the same-named
    /// fields in SPluginsRaceSession_t.
    /// </summary>
    public struct SPluginsKartSession_t {
        public int m_iSession;
        public int m_iSessionSeries;
        public int m_iConditions;
        public float m_fAirTemperature;
        public float m_fTrackTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szSetupFileName;
    }

    /// <summary>
    /// The fields are private, so nothing here reads split data. The struct only reserves space for
    /// each of the four entries in m_sSplit.
    /// </summary>
    public struct SPluginsKartSplit_t {
        private int m_iSplit;
        private int m_iSplitTime;
        private int m_iBestDiff;
    }

    public struct SPluginsRaceEvent_t {
        public int m_iType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szTrackName;
        public float m_fTrackLength;
    }

    public struct SPluginsRaceSessionState_t {
        public int m_iSession;
        public int m_iSessionSeries;
        public int m_iSessionState;
        public int m_iSessionLength;
    }

    /// <summary>
    /// The entry and grid arrays are marshalled as 50 ints each, whatever m_iNumEntries holds.
    /// </summary>
    public struct SPluginsRaceSession_t {
        public int m_iSession;
        public int m_iSessionSeries;
        public int m_iGroup1;
        public int m_iGroup2;
        public int m_iSessionState;
        public int m_iSessionLength;
        public int m_iSessionNumLaps;
        public int m_iNumEntries;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public int[] m_aiEntries;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public int[] m_aiGrid;
        public int m_iConditions;
        public float m_fAirTemperature;
        public float m_fTrackTemperature;
    }

    /// <summary>
    /// Top-level layout of the shared-memory block. Fields are read in declaration order, and the
    /// nested structs and fixed arrays are laid out inline.
    /// </summary>
    public struct SProxyData_t {
        public int m_iVersion;
        /// <summary>
        /// Read by IsGameInRace (greater than 0) and IsGamePaused (equal to 1).
        /// </summary>
        public int m_iState;
        public SPluginsKartEvent_t m_sEvent;
        public SPluginsKartSession_t m_sSession;
        public SPluginsKartLap_t m_sLap;
        /// <summary>
        /// Split index that GD_CurrentSectorIndex reports after adding one.
        /// </summary>
        public int m_iSplit;
        /// <summary>
        /// Must hold four entries when built by hand, as GetDataSample does, to match SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public SPluginsKartSplit_t[] m_sSplit;
        public SPluginsKartData_t m_sData;
        public float m_fTime;
        public float m_fPos;
        /// <summary>
        /// Read as seconds by GD_CurrentLapTime.
        /// </summary>
        public float m_fCurLapTime;
        public int m_iLastLapMinRPM;
        public int m_iLastLapMaxRPM;
        public float m_fLastLapMinTemp;
        public float m_fLastLapMaxTemp;
        /// <summary>
        /// Read as milliseconds by GD_BestLapTime, and the field after it by GD_LastLapTime.
        /// </summary>
        public float m_bestLapTime;
        public float m_lastLapTime;
        public SPluginsRaceEvent_t m_sRaceEvent;
        public SPluginsRaceSessionState_t m_RaceSessionState;
        public SPluginsRaceSession_t m_RaceSession;
        public int RaceEntriesLoaded;
    }

    /// <summary>
    /// Three consecutive floats used as the element type of m_aafRot.
    /// </summary>
    public struct Vector {
        public float X;
        public float Y;
        public float Z;
    }
}
