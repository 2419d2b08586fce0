/*
 * Adapts MotoGP18 UDP telemetry to the shared game-data model. A MotoGP18Reader receives the
 * packets, and GetNewRawData hands its latest packet to the base manager. PreParseData turns the
 * packet's rotation into Euler angles, and each GD_ override maps raw packet fields onto one
 * generic property. The bike has one front and one rear, so each front or rear value is copied to
 * both the left and right corners. Channels the packets lack are flagged NotAvailable and return
 * 0, zero times, empty strings or null, while lap, sector and best-lap values are derived from the
 * raw timing fields.
 */
using GameReaderCommon;
using Feedback = GameReaderCommon.Feedback;
using static GameReaderCommon.GeometryUtilities;
using GSIReader.UDP;
using WoteverCommon.Extensions;
using System;
using System.Collections.Generic;

namespace GSIReader.MotoGP18
{
  public class MotoGP18Manager : GameManagerBase<MotoGP18Packet, MotoGP18Reader>, IUDPGame, IUDPForward
  {
    public MotoGP18Manager() : base() { }
    /// <summary>
    /// Length per track, keyed by the exact track string the game sends. The dictionary uses the
    /// default case-sensitive string comparer, so "redbullring" matches only that spelling.
    /// GD_TrackLength looks names up here.
    /// </summary>
    public static Dictionary<string, int> TrackLengths = new Dictionary<string, int>()
    {
      { "Losail", 5380 },
      { "Argentina", 4806 },
      { "Texas", 5516 },
      { "Jerez", 4428 },
      { "LeMans", 4185 },
      { "Mugello", 5245 },
      { "Catalunya", 4655 },
      { "Assen", 4555 },
      { "Sachsenring", 3671 },
      { "Brno", 5403 },
      { "redbullring", 4318 },
      { "Silverstone", 5891 },
      { "Misano", 4226 },
      { "Aragon", 5078 },
      { "Chang", 4554 },
      { "Motegi", 4801 },
      { "Phillipisland", 4445 },
      { "Sepang", 5543 },
      { "Valencia", 4005 }
    };


    [NotAvailable]
    protected override int GD_Flag_Green()
    {
      return 0;
    }

    [NotAvailable]
    protected override double GD_Handbrake()
    {
      return 0;
    }
    /// <summary>
    /// Returns 0 like the unavailable channels, though it carries no NotAvailable flag.
    /// </summary>
    protected override int GD_MaxGears()
    {

      return 0;
    }
    [NotAvailable]
    public override int GD_TurnIndicatorLeft()
    {
      return 0;
    }
    [NotAvailable]
    public override int GD_TurnIndicatorRight()
    {
      return 0;
    }
    [NotAvailable]
    protected override double GD_ERSMax()
    {
      return 0;
    }
    [NotAvailable]
    protected override int GD_Flag_Orange()
    {
      return 0;
    }
    [NotAvailable]
    protected override double GD_ERSStored()
    {
      return 0;
    }
    [NotAvailable]
    protected override int? GD_EngineMap()
    {
      return null;
    }

    /// <summary>
    /// Set by PreParseData for each parsed packet and read by the three orientation getters.
    /// </summary>
    EulerAngle eulerAngle;

    /// <summary>
    /// Creates a fresh MotoGP18Reader bound to the given UDP port and returns it as an IDisposable.
    /// </summary>
    public IDisposable GetNewReader(int port)
    {
      return new MotoGP18Reader(port);
    }

    /// <summary>
    /// Disposes the reader that GetNewRawData and IsGameRunning depend on, so neither should be
    /// used after Exit.
    /// </summary>
    public override void Exit()
    {
      datareader.Dispose();
    }

    /// <summary>
    /// Yaw and pitch are sign-flipped while roll is passed through unchanged, so a converted yaw of
    /// 0.3 is reported as -0.3.
    /// </summary>
    public override double GD_OrientationYaw()
    {
      return -eulerAngle.Yaw;
    }

    public override double GD_OrientationPitch()
    {
      return -eulerAngle.Pitch;
    }

    public override double GD_OrientationRoll()
    {
      return eulerAngle.Roll;
    }


    /// <summary>
    /// Advertises the feedback channels this game supplies; GD_FeedbackData fills the suspension
    /// velocity and wheel slip ones.
    /// </summary>
    protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
    {
      return new Feedback.FeedbackCapabilities()
      {
        Brake = true,
        RPM = true,
        Speed = true,
        YawPitchRoll = true,
        WheelsSlip = true,
        SuspensionVelocity = true
      };
    }
    /// <summary>
    /// Builds motion feedback by comparing the newest packet with the previous one.
    /// </summary>
    protected override Feedback.FeedbackData GD_FeedbackData()
    {
      var res = new Feedback.FeedbackData();
      res.DefaultMaxSpeed = 100.0;

      // Values are filled only while the game runs, above 1 km/h and once a previous packet
      // exists. Otherwise the result carries only DefaultMaxSpeed.
      if (this.data.GameRunning && this.data.NewData.SpeedKmh > 1.0 && this.data.GameOldData != null)
      {
        // Suspension velocity is the absolute change in suspension position divided by the seconds
        // between the two packets. For example, a front position moving from 0.10 to 0.12 over
        // 0.02 s gives 1.0.
        double suspension_velocity_F = this.data.GameOldData == null
            ? 0.0
            : (Math.Abs(this.data.GameNewData.Raw.SuspensionPositionF - this.data.GameOldData.Raw.SuspensionPositionF) /
               (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds);
        // The single front value feeds both front corners, and the rear value below feeds both
        // rear corners.
        res.FrontLeftSuspensionVelocity = res.FrontRightSuspensionVelocity = suspension_velocity_F;

        double suspension_velocity_R = this.data.GameOldData == null
            ? 0.0
            : (Math.Abs(this.data.GameNewData.Raw.SuspensionPositionR - this.data.GameOldData.Raw.SuspensionPositionR) /
               (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds);
        res.RearLeftSuspensionVelocity = res.RearRightSuspensionVelocity = suspension_velocity_R;
        // Slip indices 0 and 1 take front slip, and indices 2 and 3 take rear slip.
        res.WheelSlip[0] = res.WheelSlip[1] = this.data.GameNewData.Raw.WheelSlipF;
        res.WheelSlip[2] = res.WheelSlip[3] = this.data.GameNewData.Raw.WheelSlipR;
      }

      return res;
    }
    protected override double GD_MaxRpm()
    {
      return NewData.Raw.MaxRpm;
    }
    protected override double GD_Rpms()
    {
      return NewData.Raw.RPM;
    }
    public override MotoGP18Packet GetDataSample()
    {
      // A default packet serves as the data sample.
      return default(MotoGP18Packet);
    }
    protected override double GD_SpeedKmh()
    {
      // The factor 3.6 converts metres per second to km/h, so a raw 50 gives 180.
      return NewData.Raw.Speed * 3.6f;
    }
    /// <summary>
    /// Race, menu and pause state are fixed: always in race, never in menus and never paused.
    /// </summary>
    public override bool IsGameInRace()
    {
      return true;
    }
    protected override MotoGP18Packet GetNewRawData()
    {
      // The base manager receives whatever packet the reader holds as latest.
      return datareader.LatestData;
    }
    protected override bool IsGameInMenus()
    {
      return false;
    }
    protected override bool IsGamePaused()
    {
      return false;
    }
    protected override bool IsGameRunning()
    {
      // Running state comes straight from the reader, not from packet contents.
      return datareader.IsRunning;
    }
    protected override void PreParseData()
    {
      // R2, R3 and R4 are passed first and R1 last. The resulting angles back the yaw, pitch and
      // roll getters.
      eulerAngle = ToEulerAngle(NewData.Raw.R2, NewData.Raw.R3, NewData.Raw.R4, NewData.Raw.R1);
    }

    [NotAvailable]
    protected override int GD_ABSActive()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_ABSLevel()
    {
      return 0;
    }

    [NotAvailable]
    protected override double GD_AirTemperature()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override TimeSpan GD_AllTimeBest()
    {
      return TimeSpan.Zero;
    }

    /// <summary>
    /// Tracks the best lap by comparing each last-lap time with the previous best. With a previous
    /// best of zero, a 95.2 s lap becomes the best; a later 94.8 s lap replaces it, and a 96.0 s
    /// lap leaves 94.8 s. Without OldData, both comparisons against null are false and
    /// TimeSpan.Zero is returned.
    /// </summary>
    protected override TimeSpan GD_BestLapTime()
    {
      TimeSpan res = TimeSpan.FromSeconds(NewData.Raw.LastLapTime);
      if (res > TimeSpan.Zero && OldData?.BestLapTime == TimeSpan.Zero) return res;
      if (res < OldData?.BestLapTime) return res;
      return (OldData?.BestLapTime).GetValueOrDefault();
    }

    protected override double GD_Brake()
    {
      // Takes the stronger of front and rear brake and scales it by 100, so 0.4 front and 0.75
      // rear gives 75.
      return Math.Max(NewData.Raw.BrakeF, NewData.Raw.BrakeR) * 100f;
    }

    [NotAvailable]
    protected override double? GD_BrakeBias()
    {
      // Returns 0 rather than null, despite the nullable return type.
      return 0d;
    }

    /// <summary>
    /// The one front temperature serves both front corners; the rear getters do the same with the
    /// rear value.
    /// </summary>
    protected override double GD_BrakeTemperatureFrontLeft()
    {
      return NewData.Raw.BrakeTempF;
    }

    protected override double GD_BrakeTemperatureFrontRight()
    {
      return NewData.Raw.BrakeTempF;
    }

    protected override double GD_BrakeTemperatureRearLeft()
    {
      return NewData.Raw.BrakeTempR;
    }

    protected override double GD_BrakeTemperatureRearRight()
    {
      return NewData.Raw.BrakeTempR;
    }

    protected override double[] GD_CarCoordinates()
    {
      // Swaps Y and Z, so the array order is X, Z, Y.
      return new double[] { NewData.Raw.CoordinatesX, NewData.Raw.CoordinatesZ, NewData.Raw.CoordinatesY };
    }

    [NotAvailable]
    protected override double GD_CarDamage1()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_CarDamage2()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_CarDamage3()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_CarDamage4()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_CarDamage5()
    {
      return 0.0;
    }

    protected override string GD_CarModel()
    {
      return NewData.Raw.Model;
    }

    protected override double GD_Clutch()
    {
      // Scaled by 100, the same as brake and throttle.
      return NewData.Raw.Clutch * 100f;
    }

    protected override int GD_CompletedLaps()
    {
      // A raw count of 255 is reported as 0 laps.
      if (NewData.Raw.CompletedLaps != 255)
        return NewData.Raw.CompletedLaps;
      return 0;
    }

    protected override TimeSpan GD_CurrentLapTime()
    {
      return TimeSpan.FromSeconds(NewData.Raw.LapTime);
    }

    protected override int GD_CurrentSectorIndex()
    {
      // The sector index is one plus the number of positive sector times. S1 = 31.2 with S2 and S3
      // at 0 gives 2.
      return (NewData.Raw.S1 > 0 ? 1 : 0) + (NewData.Raw.S2 > 0 ? 1 : 0) + (NewData.Raw.S3 > 0 ? 1 : 0) + 1;
    }

    [NotAvailable]
    protected override double? GD_DeltaToAllTimeBest()
    {
      return null;
    }

    [NotAvailable]
    protected override double? GD_DeltaToSessionBest()
    {
      return null;
    }

    [NotAvailable]
    protected override int GD_DRSAvailable()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_DRSEnabled()
    {
      return 0;
    }

    [NotAvailable]
    protected override double GD_EngineTorque()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override int GD_Flag_Black()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Blue()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Checkered()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_White()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_Flag_Yellow()
    {
      return 0;
    }

    [NotAvailable]
    protected override double GD_Fuel()
    {
      return 0.0;
    }

    protected override string GD_Gear()
    {
      // The gear is the raw gear value's text form, with no mapping for neutral or reverse.
      return NewData.Raw.gear.ToString();
    }

    [NotAvailable]
    protected override int GD_IsInPit()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_IsInPitLane()
    {
      return 0;
    }

    protected override TimeSpan GD_LastLapTime()
    {
      // The raw seconds value, which GD_BestLapTime also builds on.
      return TimeSpan.FromSeconds(NewData.Raw.LastLapTime);
    }

    [NotAvailable]
    protected override double GD_MaxFuel()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_MaxTurbo()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_OilPressure()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_OilTemperature()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override int GD_PitLimiterOn()
    {
      return 0;
    }

    protected override int GD_Position()
    {
      return NewData.Raw.Position;
    }

    [NotAvailable]
    protected override double GD_RoadTemperature()
    {
      return 0.0;
    }

    protected override TimeSpan? GD_Sector2Time()
    {
      // A non-positive sector time gives TimeSpan.Zero, not null.
      return (NewData.Raw.S2 > 0) ? TimeSpan.FromSeconds((double)NewData.Raw.S2) : TimeSpan.Zero;
    }

    protected override TimeSpan? GD_Sector1Time()
    {
      return (NewData.Raw.S1 > 0) ? TimeSpan.FromSeconds((double)NewData.Raw.S1) : TimeSpan.Zero;
    }

    [NotAvailable]
    protected override TimeSpan GD_SessionTimeLeft()
    {
      return TimeSpan.Zero;
    }

    [NotAvailable]
    protected override string GD_SessionTypeName()
    {
      return "";
    }

    [NotAvailable]
    protected override int GD_TCActive()
    {
      return 0;
    }

    [NotAvailable]
    protected override int GD_TCLevel()
    {
      return 0;
    }

    protected override double GD_Throttle()
    {
      return NewData.Raw.Throttle * 100f;
    }

    [NotAvailable]
    protected override int GD_TotalLaps()
    {
      return 0;
    }

    [NotAvailable]
    protected override string GD_TrackConfig()
    {
      return null;
    }
    protected override double GD_TrackLength()
    {
      // Names missing from TrackLengths yield 0 instead of throwing.
      return TrackLengths.GetValueOrDefault(GD_TrackName());
    }

    protected override string GD_TrackName()
    {
      // This string is the key used in TrackLengths.
      return NewData.Raw.Track;
    }

    [NotAvailable]
    protected override double GD_Turbo()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtFrontLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtFrontRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtRearLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreDirtRearRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureFrontLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureFrontRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureRearLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyrePressureRearRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftInner()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftMiddle()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontLeftOuter()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightInner()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightMiddle()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureFrontRightOuter()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftInner()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftMiddle()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearLeftOuter()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightInner()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightMiddle()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreTemperatureRearRightOuter()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreWearFrontLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreWearFrontRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreWearRearLeft()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_TyreWearRearRight()
    {
      return 0.0;
    }

    [NotAvailable]
    protected override double GD_WaterTemperature()
    {
      return 0.0;
    }
  }
}
